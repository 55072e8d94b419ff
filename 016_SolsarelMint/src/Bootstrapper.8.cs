#nullable enable
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Tasks;
using Bellefen.Core;

namespace Solsarel.Mint;

public partial class Bootstrapper
{
    private async Task<BellefenInstance> FindRemoteInstance(string uuid, MultipleTaskHandler handler, IObservableCache<ServiceDescriptor, string> descriptors)
    {
        //** wait for an instance
        handler.Execute(new TaskCommand(this, "Wait for instance", "Waiting for remote instance"));
        // Completes only when a changeset holds a launcher service whose host id matches uuid,
        // ignoring case and whitespace; if none ever appears, this await never returns.
        var rs = await descriptors
            .Connect()
            .Filter(svc => svc.Type.ToUpperInvariant() == "LAUNCHER")
            .AsObservableCache()
            .Connect()
            .Filter(x => uuid.CompareLowerNoWhitespace(x.HostUuid))
            .FirstAsync();
        // Only the first change of that changeset is used, even if it carries several matching
        // launchers.
        var r = rs.FirstOrDefault().Current;
        handler.Execute(new TaskCommand(this, "Wait for instance", null, -1, true));
        Thread.Sleep(250);
        var inst = new BellefenInstance(r.Hostname, r.IPAddress, r.HostUuid, descriptors);
        return inst;
    }

    private async Task WaitForPing(MultipleTaskHandler handler, string hostname)
    {
        //** wait for a response from the remote control
        handler.Execute(new TaskCommand(this, "Ping", "Searching for remote control"));

        // Polls every 250 ms and finishes on the first successful reply; an unreachable host keeps
        // this waiting forever.
        await Observable.Interval(TimeSpan.FromMilliseconds(250)).Select(_ =>
            {
                var pingSender = new Ping();

                // Wait 100 ms for a reply.
                var timeout = 100;

                // Set options for transmission:
                // The data can go through 64 gateways or routers
                // before it is destroyed, and the data packet
                // cannot be fragmented.
                // ReSharper disable once UnusedVariable
                var options = new PingOptions(64, true);

                // Blocks the timer thread for up to 100 ms per tick; a PingException here, such as
                // for an unresolvable name, faults the sequence and the await.
                var reply = pingSender.Send(hostname, timeout);

                // Check reply.Status:
                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }

                return false;
            })
            .Where(x => x)
            .FirstAsync();

        handler.Execute(new TaskCommand(this, "Ping", null, -1, true));
    }
}
