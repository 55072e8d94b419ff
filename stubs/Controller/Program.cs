// Stand-in for the Machinekit controller host: the program. Starts the Bellefen channels and DNS-SD on
// 127.0.0.1 at the ports of Mint's --bellefen-shim mode (or the --shim-*-port= given) and runs until
// Ctrl+C.
using System;
using System.Threading;

namespace Solsarel.Stubs.Controller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = ControllerOptions.Parse(args);
            using (var host = new ControllerHost(options))
            {
                host.Start();
                Console.WriteLine($"controller stand-in on 127.0.0.1: status {host.StatusPort}, command {host.CommandPort}, " +
                                  $"launcher {host.LauncherPort}, launchercmd {host.LauncherCommandPort}, message {host.MessagePort}, " +
                                  $"halrcomp {host.HalComponentPort}, halrcmd {host.HalCommandPort}, dns-sd {(options.DnsPort < 0 ? "off" : host.DnsPort.ToString())}");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
                host.Stop();
            }
            return 0;
        }
    }
}
