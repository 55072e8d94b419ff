/*
 * Collects the outputs that take part in device-output override handling and emits the HAL and GUI
 * wiring for them. BuildChannelDescriptors scans aux outputs, then active probes that have an
 * activation path, then position-dependent outputs, and skips any whose emergency policy is
 * Direct. ConfigureChannels must run before HAL emission. It fills the two lookup tables that give
 * each channel its pin index and HAL name, and these also set the pincount written by
 * AppendHalModuleInstantiate. AppendHalEntry then wires the module's state pins and a GUI
 * component, but only for channels with manual override enabled. The JSON converter persists only
 * the command-valid net.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    [Newtonsoft.Json.JsonConverter(typeof(MachineDeviceOutputsConfigJsonConverter))]
    public class MachineDeviceOutputsConfig :
        IMachineComponentConfig,
        IHalModule,
        IHalEntry
    {
        /// <summary>
        /// Module name and instance prefix used in the newinst line. Per-channel pins are addressed
        /// as devout.&lt;index&gt;.&lt;pin&gt;, for example devout.0.saved-cmd.
        /// </summary>
        public const string Module = "solsarel_device_output";
        public const string InstanceName = "devout";
        public const string GuiComponentName = "gui-devout";
        public const string MachineIsOnPin = "machine-is-on";
        public const string ProgramIsIdlePin = "program-is-idle";
        public const string ManualOverrideEnabledPin = "manual-override-enabled";
        /// <summary>
        /// Default for CommandValidNet. It matches the mach-en net that the enable config drives
        /// from motion.motion-enabled.
        /// </summary>
        public const string DefaultCommandValidNet = "mach-en";
        public const string DefaultOverrideEnabledNet = "device-output-override-enabled";
        public string ComponentConfigTitle => "Device Outputs";
        public int ComponentOutputPriority => 101;
        public string ModuleName => Module;
        public string InstancePrefix => InstanceName;

        public IEnumerable<MachineHalFunctConfig> Functions =>
            new[]
            {
                new MachineHalFunctConfig("funct", "servo-thread", 249)
            };

        public IEnumerable<Type> Depends => new[] { typeof(MachineMotionConfig) };

        public TitledProperty<string> CommandValidNet { get; }

        /// <summary>
        /// Number of registered channels. It stays zero until ConfigureChannels has registered at
        /// least one descriptor.
        /// </summary>
        public int ChannelCount => channelIndexes_.Count;

        /// <summary>
        /// Never below 1, so the module is instantiated even with no channels: zero channels give
        /// pincount=1, three channels give pincount=3.
        /// </summary>
        public int PinCount => Math.Max(1, ChannelCount);

        /// <summary>
        /// Maps a channel's safe name to its zero-based pin index, in registration order. Keys are
        /// compared ignoring case, so names that differ only in case collide.
        /// </summary>
        private readonly Dictionary<string, int> channelIndexes_ =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps the same safe-name keys to the descriptor's HalSafeName. RegisterChannel adds to
        /// both tables together, so they always hold the same keys.
        /// </summary>
        private readonly Dictionary<string, string> channelHalNames_ =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public MachineDeviceOutputsConfig(string commandValidNet = DefaultCommandValidNet)
        {
            // Null or blank input falls back to mach-en, and any other input is trimmed, so "
            // spindle-ok " is stored as "spindle-ok".
            CommandValidNet = new TitledProperty<string>(
                "Command Valid Net",
                string.IsNullOrWhiteSpace(commandValidNet) ? DefaultCommandValidNet : commandValidNet.Trim());
        }

        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // Relies on ConfigureChannels having run first. Otherwise ChannelCount is 0 and
            // pincount=1 is written whatever outputs are configured.
            sb.AppendUnixLine($"newinst {ModuleName} {InstanceName} pincount={PinCount}");
        }

        public void AppendHalEntry(
            StringBuilder sb,
            MachineConfigCommonComponents commonComps,
            IEnumerable<ConfigKvp> opts)
        {
            // Recomputes descriptors from the common components instead of reading the registered
            // tables. A null commonComps gives an empty list and takes the early return below.
            var manualChannels = BuildChannelDescriptors(commonComps?.Components, opts)
                .Where(c => c.ManualOverrideEnabled)
                .ToList();

            // When no channel allows manual override, nothing is written, not even the state nets.
            if (manualChannels.Count == 0)
            {
                return;
            }

            sb.AppendIniComment("Device Output Override State");

            // Feeds halui's machine-on and program-idle states into the module's matching pins.
            sb.AppendHalNewNetConnection(
                "devout-machine-on",
                "halui.machine.is-on",
                $"{InstanceName}.{MachineIsOnPin}");
            sb.AppendHalNewNetConnection(
                "devout-program-idle",
                "halui.program.is-idle",
                $"{InstanceName}.{ProgramIsIdlePin}");
            // The module's manual-override-enabled pin is put on device-output-override-enabled.
            // Nothing else in this file drives that net.
            sb.AppendHalNewNetConnection(
                DefaultOverrideEnabledNet,
                $"{InstanceName}.{ManualOverrideEnabledPin}");
            sb.AppendUnixNewLine();

            // The GUI component is built from the filtered channels only, so channels without
            // manual override get no GUI pins.
            var guiComp = BuildGuiComponent(manualChannels);
            guiComp.AppendHalEntry(sb, commonComps, opts);
        }

        /// <summary>
        /// Builds eight pins per channel, all named from the channel's HalSafeName. The first three
        /// have isOutput true and carry set, release and value requests; the other five have it
        /// false. Four of those five also name a module pin devout.&lt;index&gt;.&lt;pin&gt;, and
        /// the index comes from GetChannelIndex, which throws if ConfigureChannels did not register
        /// the channel.
        /// </summary>
        private MachineHalGuiCompConfig BuildGuiComponent(
            IEnumerable<MachineDeviceOutputChannelDescriptor> manualChannels)
        {
            var pins = new List<MachineHalGuiPinConfig>();

            foreach (var channel in manualChannels)
            {
                var safeName = channel.HalSafeName;
                // Example: if two aux outputs are registered before a probe, the probe's index is
                // 2 and its module pins are devout.2.*.
                var index = GetChannelIndex(channel.ChannelName);
                var halName = $"{InstanceName}.{index}";

                pins.Add(new MachineHalGuiPinConfig(
                    $"{safeName}-override-set",
                    $"{safeName}-override-set",
                    "bit",
                    true));
                pins.Add(new MachineHalGuiPinConfig(
                    $"{safeName}-override-release",
                    $"{safeName}-override-release",
                    "bit",
                    true));
                pins.Add(new MachineHalGuiPinConfig(
                    $"{safeName}-override-value",
                    $"{safeName}-override-value",
                    "bit",
                    true));
                // The GUI pin keeps the shorter -override-enabled name, but its second argument is
                // the -effective-override-enabled name.
                pins.Add(new MachineHalGuiPinConfig(
                    $"{safeName}-override-enabled",
                    $"{safeName}-effective-override-enabled",
                    "bit",
                    false,
                    null,
                    $"{halName}.effective-override-enabled"));

                // Passes channel.ChannelName itself as the second argument, rather than a name
                // derived from the safe name.
                pins.Add(new MachineHalGuiPinConfig(
                    $"{safeName}-out",
                    channel.ChannelName,
                    "bit",
                    false));
                pins.Add(new MachineHalGuiPinConfig(
                    $"{safeName}-saved-cmd",
                    $"{safeName}-saved-cmd",
                    "bit",
                    false,
                    null,
                    $"{halName}.saved-cmd"));
                pins.Add(new MachineHalGuiPinConfig(
                    $"{safeName}-override-active",
                    $"{safeName}-override-active",
                    "bit",
                    false,
                    null,
                    $"{halName}.override-active"));
                pins.Add(new MachineHalGuiPinConfig(
                    $"{safeName}-normal-blocked",
                    $"{safeName}-normal-blocked",
                    "bit",
                    false,
                    null,
                    $"{halName}.normal-blocked"));
            }

            return new MachineHalGuiCompConfig(
                GuiComponentName,
                pins);
        }

        /// <summary>
        /// Both tables are cleared first, so a repeat call rebuilds the indexes from scratch
        /// instead of appending to them. A null component list leaves them empty.
        /// </summary>
        public void ConfigureChannels(
            IEnumerable<IMachineComponentConfig> components,
            IEnumerable<ConfigKvp> opts)
        {
            channelIndexes_.Clear();
            channelHalNames_.Clear();

            if (components == null)
            {
                return;
            }

            foreach (var descriptor in BuildChannelDescriptors(components, opts))
            {
                RegisterChannel(descriptor);
            }
        }

        /// <summary>
        /// The order is fixed: aux outputs, then probes, then position-dependent outputs, each in
        /// its configured order. Once registered, this order becomes the pin index order. Outputs
        /// with the Direct emergency policy never get a channel.
        /// </summary>
        public static IReadOnlyList<MachineDeviceOutputChannelDescriptor> BuildChannelDescriptors(
            IEnumerable<IMachineComponentConfig> components,
            IEnumerable<ConfigKvp> opts)
        {
            var channels = new List<MachineDeviceOutputChannelDescriptor>();
            if (components == null)
            {
                return channels;
            }

            foreach (var auxOutputs in components.OfType<MachineAuxOutputsConfig>())
            {
                foreach (var output in auxOutputs.Outputs)
                {
                    if (output.EmergencyPolicy.Value ==
                        MachineDeviceOutputEmergencyPolicy.Direct)
                    {
                        continue;
                    }

                    var channelName = DeviceOutputHal.GetAuxOutputChannelName(output);
                    channels.Add(new MachineDeviceOutputChannelDescriptor(
                        channelName,
                        channelName,
                        output.DisplayName.Value,
                        output.EmergencyPolicy.Value,
                        output.ManualOverrideEnabled.Value));
                }
            }

            foreach (var probeConfig in components.OfType<MachineProbeConfig>())
            {
                // Probes inactive for the given opts, or with no activation path, are skipped, as
                // are probes with the Direct policy.
                foreach (var probe in probeConfig.Probes.Where(p => p.IsActiveForBase(opts)))
                {
                    if (!probe.HasActivationPath() ||
                        probe.ActivationEmergencyPolicy.Value ==
                            MachineDeviceOutputEmergencyPolicy.Direct)
                    {
                        continue;
                    }

                    var channelName = DeviceOutputHal.GetProbeActuationChannelName(probe);
                    // The display name gets " Actuator" when the probe has a separate actuation
                    // path and " Enable" otherwise. The HAL name is the probe's HalSafeName, not
                    // the channel name.
                    channels.Add(new MachineDeviceOutputChannelDescriptor(
                        channelName,
                        probe.HalSafeName,
                        probe.HasSeparateActuationPath()
                            ? probe.DisplayName + " Actuator"
                            : probe.DisplayName + " Enable",
                        probe.ActivationEmergencyPolicy.Value,
                        probe.ActivationManualOverrideEnabled.Value));
                }
            }

            foreach (var dependentOutputs in
                components.OfType<MachinePositionDependentOutputsConfig>())
            {
                foreach (var output in dependentOutputs.Outputs)
                {
                    if (output.EmergencyPolicy.Value ==
                        MachineDeviceOutputEmergencyPolicy.Direct)
                    {
                        continue;
                    }

                    var channelName = DeviceOutputHal.GetPositionDependentOutputChannelName(output);
                    // The HAL name is the output's instance name lowercased, so "Clamp1" becomes
                    // "clamp1".
                    channels.Add(new MachineDeviceOutputChannelDescriptor(
                        channelName,
                        output.InstanceName.ToLowerInvariant(),
                        output.DisplayName.Value,
                        output.EmergencyPolicy.Value,
                        output.ManualOverrideEnabled.Value));
                }
            }

            return channels;
        }

        /// <summary>
        /// Looks up by safe name, so callers may pass the raw channel name. For an unregistered
        /// channel it throws InvalidOperationException instead of returning a default index.
        /// </summary>
        public int GetChannelIndex(string channelName)
        {
            var safeName = DeviceOutputHal.GetSafeName(channelName);
            if (channelIndexes_.TryGetValue(safeName, out var index))
            {
                return index;
            }

            throw new InvalidOperationException(
                $"Device output channel '{channelName}' was not registered before HAL emission.");
        }

        /// <summary>
        /// Same lookup against channelHalNames_. For a probe channel it returns the probe's
        /// HalSafeName.
        /// </summary>
        public string GetChannelHalName(string channelName)
        {
            var safeName = DeviceOutputHal.GetSafeName(channelName);
            if (channelHalNames_.TryGetValue(safeName, out var halName))
            {
                return halName;
            }

            throw new InvalidOperationException(
                $"Device output channel '{channelName}' was not registered before HAL emission.");
        }

        private void RegisterChannel(MachineDeviceOutputChannelDescriptor descriptor)
        {
            var channelName = descriptor.ChannelName;
            var safeName = DeviceOutputHal.GetSafeName(channelName);
            // A second descriptor with the same safe name, compared ignoring case, throws before
            // either table changes.
            if (channelIndexes_.ContainsKey(safeName))
            {
                throw new InvalidOperationException(
                    $"Device output channel '{channelName}' is declared more than once.");
            }

            // Uses the current count as the index, so indexes run 0, 1, 2 with no gaps.
            channelIndexes_.Add(safeName, channelIndexes_.Count);
            channelHalNames_.Add(safeName, descriptor.HalSafeName);
        }

        public static MachineDeviceOutputsConfig GetDefaultConfig() =>
            new MachineDeviceOutputsConfig(DefaultCommandValidNet);
    }

    public class MachineDeviceOutputsConfigJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(MachineDeviceOutputsConfig);

        /// <summary>
        /// Reads only CommandValidNet, falling back to mach-en when it is missing; the constructor
        /// still trims the value or replaces a blank one. Channels are never persisted and must be
        /// rebuilt with ConfigureChannels after loading.
        /// </summary>
        public override object ReadJson(
            Newtonsoft.Json.JsonReader reader,
            Type objectType,
            object existingValue,
            Newtonsoft.Json.JsonSerializer serializer) =>
            new MachineDeviceOutputsConfig(
                Newtonsoft.Json.Linq.JObject.Load(reader)
                    .ReadProperty("CommandValidNet", MachineDeviceOutputsConfig.DefaultCommandValidNet));

        public override void WriteJson(
            Newtonsoft.Json.JsonWriter writer,
            object value,
            Newtonsoft.Json.JsonSerializer serializer)
        {
            // A null or other-typed value writes nothing at all, not even an empty object.
            if (!(value is MachineDeviceOutputsConfig cfg))
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteTypeProperty(cfg);
            writer.WriteProperty("CommandValidNet", cfg.CommandValidNet);
            writer.WriteEndObject();
        }
    }
}
