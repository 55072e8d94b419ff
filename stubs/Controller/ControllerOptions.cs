// Stand-in for the Machinekit controller host: the ports and names it serves, read from the same
// --shim-*= arguments that Mint's --bellefen-shim mode takes. Everything is bound to 127.0.0.1.
using System;
using System.Collections.Generic;

namespace Solsarel.Stubs.Controller
{
    /// <summary>
    /// A port of 0 binds a free port; the host reports the one it got.
    /// </summary>
    public sealed class ControllerOptions
    {
        public string Hostname { get; set; } = "mint-shim.local.";
        public string Uuid { get; set; } = "00000000-0000-0000-0000-00000000feed";
        public int StatusPort { get; set; } = 5500;
        public int CommandPort { get; set; } = 5501;
        public int LauncherPort { get; set; } = 5502;
        public int LauncherCommandPort { get; set; } = 5503;
        public int MessagePort { get; set; } = 5504;
        public int HalComponentPort { get; set; } = 5505;
        public int HalCommandPort { get; set; } = 5506;
        /// <summary>
        /// DNS-SD answers on this port of 127.0.0.1; -1 leaves DNS-SD off.
        /// </summary>
        public int DnsPort { get; set; } = 5353;
        /// <summary>
        /// The machine's axis letters, out of XYZABCUVW.
        /// </summary>
        public string Axes { get; set; } = "XYZ";
        /// <summary>
        /// Where a program opened by a path not found as given is looked up by its file name (in
        /// subfolders too), e.g. the remote mirror folder of Mint's shim mode.
        /// </summary>
        public string ProgramDirectory { get; set; }

        /// <summary>
        /// Reads --shim-status-port=5600 and the like; unknown keys are ignored, the last value wins.
        /// </summary>
        public static ControllerOptions Parse(IEnumerable<string> args)
        {
            var options = new ControllerOptions();
            foreach (var raw in args ?? Array.Empty<string>())
            {
                var parts = (raw ?? string.Empty).Trim().TrimStart('-', '/').Split(new[] { '=' }, 2);
                if (parts.Length != 2)
                    continue;
                var value = parts[1];
                switch (parts[0].ToLowerInvariant())
                {
                    case "shim-hostname": options.Hostname = value; break;
                    case "shim-uuid": options.Uuid = value; break;
                    case "shim-status-port": options.StatusPort = int.Parse(value); break;
                    case "shim-command-port": options.CommandPort = int.Parse(value); break;
                    case "shim-launcher-port": options.LauncherPort = int.Parse(value); break;
                    case "shim-launchercmd-port": options.LauncherCommandPort = int.Parse(value); break;
                    case "shim-message-port": options.MessagePort = int.Parse(value); break;
                    case "shim-halcomp-port": options.HalComponentPort = int.Parse(value); break;
                    case "shim-halcmd-port": options.HalCommandPort = int.Parse(value); break;
                    case "dns-port": options.DnsPort = int.Parse(value); break;
                    case "axes": options.Axes = value; break;
                    case "program-dir": options.ProgramDirectory = value.Trim('"'); break;
                }
            }
            return options;
        }
    }
}
