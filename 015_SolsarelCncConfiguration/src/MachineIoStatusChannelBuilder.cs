/*
 * Turns the selected machine component configs into a list of status channels for a GUI component,
 * with one channel per distinct net and direction. Build walks each supported component type in a
 * fixed order and collects candidate nets with display and group names. It drops blank nets, keeps
 * the first candidate for each direction and net pair, and gives each survivor a unique pin name.
 * CreateGuiComponent then turns the resulting descriptors into bit pins on a component named
 * gui-io-status.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Validates the pin and net names up front; a blank display name falls back to the net name,
    /// and a blank group falls back to General.
    /// </summary>
    public sealed class MachineIoStatusChannelDescriptor
    {
        public string PinName { get; }
        public string NetName { get; }
        public string DisplayName { get; }
        public string GroupName { get; }
        public MachineIoStatusChannelDirection Direction { get; }

        public MachineIoStatusChannelDescriptor(string pinName, string netName, string displayName, string groupName, MachineIoStatusChannelDirection direction)
        {
            if (string.IsNullOrWhiteSpace(pinName)) throw new ArgumentException("Pin name is required.", nameof(pinName));
            if (string.IsNullOrWhiteSpace(netName)) throw new ArgumentException("Net name is required.", nameof(netName));
            PinName = pinName;
            NetName = netName;
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? netName : displayName.Trim();
            GroupName = string.IsNullOrWhiteSpace(groupName) ? "General" : groupName.Trim();
            Direction = direction;
        }
    }

    public static class MachineIoStatusChannelBuilder
    {
        public const string ComponentName = "gui-io-status";

        private sealed class StatusCandidate
        {
            public string NetName { get; }
            public string DisplayName { get; }
            public string GroupName { get; }
            public MachineIoStatusChannelDirection Direction { get; }

            public StatusCandidate(string netName, string displayName, string groupName, MachineIoStatusChannelDirection direction)
            {
                NetName = netName;
                DisplayName = displayName;
                GroupName = groupName;
                Direction = direction;
            }
        }

        public static IReadOnlyList<MachineIoStatusChannelDescriptor> Build(IEnumerable<IMachineComponentConfig> components)
        {
            var candidates = new List<StatusCandidate>();
            // A null input counts as no components; the result is materialised once because it is
            // filtered by type several times below.
            var selectedComponents = (components ?? Enumerable.Empty<IMachineComponentConfig>()).ToList();

            foreach (var aux in selectedComponents.OfType<MachineAuxInputsConfig>())
            {
                foreach (var input in aux.Inputs)
                    Add(candidates, input.GetNetName(), input.DisplayName.Value, "General", MachineIoStatusChannelDirection.Input);
            }
            foreach (var aux in selectedComponents.OfType<MachineAuxOutputsConfig>())
            {
                foreach (var output in aux.Outputs)
                {
                    var net = output.GetNetName();
                    Add(candidates, net, output.DisplayName.Value, "General", MachineIoStatusChannelDirection.Output);
                    if (output.Fault != null)
                        Add(candidates, net + "-fault", Display(output.DisplayName.Value, net) + " Fault", "General", MachineIoStatusChannelDirection.Input);
                }
            }
            foreach (var probe in selectedComponents.OfType<MachineProbeConfig>())
            {
                foreach (var p in probe.Probes)
                {
                    Add(candidates, p.HalSafeName, p.DisplayName, "Probes", MachineIoStatusChannelDirection.Input);
                    // An actuator channel is added only for probes that report an activation path,
                    // and its net name comes from DeviceOutputHal.
                    if (p.HasActivationPath())
                    {
                        var actuator = DeviceOutputHal.GetProbeActuationChannelName(p);
                        Add(candidates, actuator, Display(p.DisplayName, p.HalSafeName) + " Actuator", "Probes", MachineIoStatusChannelDirection.Output);
                    }
                }
            }
            foreach (var positionOutputs in selectedComponents.OfType<MachinePositionDependentOutputsConfig>())
            {
                foreach (var output in positionOutputs.Outputs)
                {
                    var actual = DeviceOutputHal.GetPositionDependentOutputChannelName(output);
                    Add(candidates, actual, output.DisplayName.Value, "Position Dependent", MachineIoStatusChannelDirection.Output);
                }
            }
            foreach (var latch in selectedComponents.OfType<MachineAbortCauseLatchConfig>())
            {
                foreach (var cause in latch.Causes)
                    Add(candidates, cause.InputNet, cause.DisplayName, "Safety", MachineIoStatusChannelDirection.Input);
            }
            foreach (var estop in selectedComponents.OfType<MachineHalEstopConfig>())
            {
                // The composite restop input is added for every estop config, while each channel
                // input depends on its own config being present.
                Add(candidates, "restop", "E-stop Composite", "Safety", MachineIoStatusChannelDirection.Input);
                if (estop.RemoteEstop != null) Add(candidates, "restop-in", "E-stop Channel 1", "Safety", MachineIoStatusChannelDirection.Input);
                if (estop.RedundantEstop != null) Add(candidates, "red-restop-in", "E-stop Channel 2", "Safety", MachineIoStatusChannelDirection.Input);
            }

            // Groups by direction plus net, ignoring case; the NUL separator keeps the two parts
            // apart. The same net used as both input and output yields two channels, while Input
            // coolant and Input COOLANT merge. The first candidate wins, so the component loop
            // order above decides which display and group names survive.
            var nets = candidates
                .GroupBy(c => c.Direction.ToString() + "\0" + c.NetName, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var descriptors = new List<MachineIoStatusChannelDescriptor>();
            foreach (var net in nets)
            {
                var prefix = net.Direction == MachineIoStatusChannelDirection.Input ? "in" : "out";
                var baseName = prefix + "-" + DeviceOutputHal.GetSafeName(net.NetName);
                var name = baseName;
                // HashSet.Add returns false on a clash, so suffixes count up from 2. If two nets
                // both map to in-x, the first keeps in-x and the second becomes in-x-2; the
                // comparison ignores case.
                for (var suffix = 2; !usedNames.Add(name); suffix++) name = baseName + "-" + suffix;
                // Descriptor validation passes here, because Add removed blank nets and every pin
                // name carries a prefix.
                descriptors.Add(new MachineIoStatusChannelDescriptor(name, net.NetName, Display(net.DisplayName, net.NetName), net.GroupName, net.Direction));
            }
            return descriptors.AsReadOnly();
        }

        public static MachineHalGuiCompConfig CreateGuiComponent(IEnumerable<MachineIoStatusChannelDescriptor> descriptors)
        {
            // Each channel becomes a bit pin that pairs its pin name with its net; null
            // descriptors give a component with no pins.
            return new MachineHalGuiCompConfig(ComponentName, (descriptors ?? Enumerable.Empty<MachineIoStatusChannelDescriptor>())
                .Select(channel => new MachineHalGuiPinConfig(channel.PinName, channel.NetName, "bit", false)));
        }

        private static void Add(ICollection<StatusCandidate> candidates, string netName, string displayName, string groupName, MachineIoStatusChannelDirection direction)
        {
            // Blank or whitespace nets are skipped, and the rest are trimmed so that grouping
            // matches on the bare name.
            if (string.IsNullOrWhiteSpace(netName)) return;
            candidates.Add(new StatusCandidate(netName.Trim(), displayName, groupName, direction));
        }

        /// <summary>
        /// Supplies the fallback for blank display names, and trims configured ones.
        /// </summary>
        private static string Display(string configured, string fallback)
        {
            return string.IsNullOrWhiteSpace(configured) ? fallback : configured.Trim();
        }
    }
}
