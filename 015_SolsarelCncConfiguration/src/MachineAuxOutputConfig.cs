/*
 * Describes one auxiliary output as an output GPIO, an optional fault GPIO, a motion output number
 * and optional naming, command-net, emergency and option-tag settings, and turns it into HAL text,
 * merged configurations and JSON. Both constructors funnel into the second one, which trims the
 * strings and drops a fault GPIO with a negative number. Every instance built here, by overlay,
 * JSON read or tag stripping, goes through that normalisation. AppendHalEntry chooses between
 * routing the output through a motion digital-out pin and wiring the GPIO directly, then adds a
 * separate fault net. The JSON converter writes only non-default values and fills missing ones
 * with fixed fallbacks on read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Configuration for a single auxiliary output.
    /// </summary>
    [JsonConverter(typeof(MachineAuxOutputConfigJsonConverter))]
    public class MachineAuxOutputConfig : IHalEntry, IOverlayableConfig, IOptionTaggable
    {
        /// <summary>
        /// Also the suffix of the generated net name when no override is set, see GetNetName.
        /// </summary>
        public TitledProperty<int> UserOutputNumber { get; }

        public MachineGpioConfig Output { get; }

        /// <summary>
        /// Null when no fault input is configured, because the constructor only assigns it for a
        /// non-null config with a non-negative GPIO number.
        /// </summary>
        public MachineGpioConfig Fault { get; }

        /// <summary>
        /// Values of 256 or more keep the output off the motion digital-out pins in AppendHalEntry.
        /// </summary>
        public TitledProperty<int> MotionOutputNumber { get; }

        public TitledProperty<string> NetNameOverride { get; }

        /// <summary>
        /// Only consulted when the output is not routed through a motion pin; in the motion branch
        /// it is ignored.
        /// </summary>
        public TitledProperty<string> CommandNetOverride { get; }

        public TitledProperty<string> DisplayName { get; }

        public TitledProperty<MachineDeviceOutputEmergencyPolicy> EmergencyPolicy { get; }

        public TitledProperty<bool> ManualOverrideEnabled { get; }

        /// <summary>
        /// Optional, outer dimension of the option scheme this output belongs to.
        /// </summary>
        public TitledProperty<string> OptionGroupProp { get; }

        /// <summary>
        /// Optional, inner dimension of the option scheme. See
        /// <see cref="OptionGroupProp"/>.
        /// </summary>
        public TitledProperty<string> OptionValueProp { get; }

        /// <summary>
        /// Exposes the tag value itself for IOptionTaggable; may be null.
        /// </summary>
        public string OptionGroup => OptionGroupProp.Value;

        public string OptionValue => OptionValueProp.Value;

        /// <summary>
        /// Convenience form taking raw GPIO numbers and wrapping them in MachineGpioConfig objects,
        /// so a negative faultGpioNum yields no Fault at all.
        /// </summary>
        public MachineAuxOutputConfig(
            int userOutputNum,
            int gpioNum,
            bool inverted,
            int faultGpioNum,
            int motionOutputNum,
            string? netnameOverride = null,
            MachineDeviceOutputEmergencyPolicy emergencyPolicy = MachineDeviceOutputEmergencyPolicy.Direct,
            bool manualOverrideEnabled = false,
            string? displayName = null,
            string? commandNetOverride = null,
            string? optionGroup = null,
            string? optionValue = null)
            : this(userOutputNum,
                   new MachineGpioConfig(gpioNum, true, inverted),
                   new MachineGpioConfig(faultGpioNum, false, false),
                   motionOutputNum,
                   netnameOverride,
                   emergencyPolicy,
                   manualOverrideEnabled,
                   displayName,
                   commandNetOverride,
                   optionGroup,
                   optionValue)
        {
        }

        public MachineAuxOutputConfig(
            int userOutputNum,
            MachineGpioConfig output,
            MachineGpioConfig fault,
            int motionOutputNum,
            string? netnameOverride = null,
            MachineDeviceOutputEmergencyPolicy emergencyPolicy = MachineDeviceOutputEmergencyPolicy.Direct,
            bool manualOverrideEnabled = false,
            string? displayName = null,
            string? commandNetOverride = null,
            string? optionGroup = null,
            string? optionValue = null)
        {
            UserOutputNumber = new TitledProperty<int>("User Output Number", userOutputNum);
            Output = output;
            // A null or negative-numbered fault counts as absent and Fault keeps its null default,
            // which AppendHalEntry and WriteJson check to skip fault output.
            if (fault != null && fault.GpioNum.Value >= 0)
            {
                Fault = fault;
            }
            MotionOutputNumber = new TitledProperty<int>("Motion Output Number", motionOutputNum);
            // Trimming makes a whitespace-only override empty, so GetNetName falls back to the
            // generated name; null stays null.
            NetNameOverride = new TitledProperty<string>("Net Name Override", netnameOverride?.Trim());
            CommandNetOverride = new TitledProperty<string>("Command Net Override", commandNetOverride?.Trim());
            DisplayName = new TitledProperty<string>("Display Name", displayName?.Trim());
            EmergencyPolicy = new TitledProperty<MachineDeviceOutputEmergencyPolicy>("Emergency Policy", emergencyPolicy);
            ManualOverrideEnabled = new TitledProperty<bool>("Manual Override Enabled", manualOverrideEnabled);
            OptionGroupProp = new TitledProperty<string>("Option Group", optionGroup?.Trim());
            OptionValueProp = new TitledProperty<string>("Option Value", optionValue?.Trim());
        }

        /// <summary>
        /// Returns the effective HAL net name of this output.
        /// </summary>
        public string GetNetName()
        {
            // Null and empty overrides both fall through, so a config read from JSON with no
            // override behaves like one built with null.
            if (!string.IsNullOrEmpty(NetNameOverride.Value))
            {
                return NetNameOverride.Value;
            }

            // For example, UserOutputNumber 3 with no override gives "auxout3", and the fault net
            // becomes "auxout3-fault".
            return $"auxout{UserOutputNumber.Value}";
        }

        /// <summary>
        /// Returns a copy of this output without its option tags.
        /// </summary>
        public MachineAuxOutputConfig AsResolvedActiveOutput()
        {
            // Output and Fault are passed as the same object references, so the copy shares them
            // with this instance; only the two option tags are cleared.
            return new MachineAuxOutputConfig(UserOutputNumber.Value,
                                              Output,
                                              Fault,
                                              MotionOutputNumber.Value,
                                              NetNameOverride.Value,
                                              EmergencyPolicy.Value,
                                              ManualOverrideEnabled.Value,
                                              DisplayName.Value,
                                              CommandNetOverride.Value,
                                              null,
                                              null);
        }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            // A null result means no GPIO lines are written for the output in either branch below.
            var gpioInstance = commonComponents.GetGpioInstance(Output);
            var netNameString = GetNetName();
            sb.AppendIniComment("Auxiliary Output " + netNameString);
            // Motion numbers below 256 route the signal through a motion digital-out pin; anything
            // higher means the output owns its GPIO net directly.
            if (MotionOutputNumber.Value < 256)
            {
                // Emit the motion output
                if (Output.GpioNum.Value < 256)
                {
                    if (gpioInstance != null)
                    {
                        Output.AppendHalConfig(sb, gpioInstance);
                        var tag = Output.GetHalGpioTag(gpioInstance);
                        // The D2 format pads the pin index, so MotionOutputNumber 5 becomes
                        // "motion.digital-out-05".
                        DeviceOutputHal.AppendDeviceOutput(sb, netNameString, FormattableString.Invariant($"motion.digital-out-{MotionOutputNumber.Value:D2}"), tag, EmergencyPolicy.Value, commonComponents.DeviceOutputs, null, false, ManualOverrideEnabled.Value);
                    }
                }
                else
                {
                    // A GPIO number of 256 or more gets no GPIO wiring; the net only carries the
                    // motion pin.
                    HalHelpers.AppendHalNetConnection(sb, netNameString, FormattableString.Invariant($"motion.digital-out-{MotionOutputNumber.Value:D2}"));
                }
            }
            else
            {
                // If we are not broadcasting it as a motion output, then we need to own the GPIO connection ourselves
                if (Output.GpioNum.Value < 256)
                {
                    // With both numbers at 256 or more, nothing but the comment header and any
                    // fault net is emitted.
                    if (gpioInstance != null)
                    {
                        Output.AppendHalConfig(sb, gpioInstance);
                        var tag = Output.GetHalGpioTag(gpioInstance);
                        // A command net replaces the motion pin as the source driving the device
                        // output.
                        if (!string.IsNullOrWhiteSpace(CommandNetOverride.Value))
                        {
                            DeviceOutputHal.AppendDeviceOutputFromCommandNet(sb, netNameString, CommandNetOverride.Value, tag, EmergencyPolicy.Value, commonComponents.DeviceOutputs, null, false, ManualOverrideEnabled.Value);
                        }
                        else
                        {
                            // Without a command net, the GPIO is just published on a new net under
                            // the output's net name.
                            HalHelpers.AppendHalNewNetConnection(sb, netNameString, tag);
                        }
                    }
                }
            }

            // The fault net is emitted independently of which output branch ran above.
            if (Fault != null)
            {
                var faultGpioInstance = commonComponents.GetGpioInstance(Fault);
                if (faultGpioInstance != null)
                {
                    Fault.AppendHalConfig(sb, faultGpioInstance);
                    var faultTag = Fault.GetHalGpioTag(faultGpioInstance);
                    HalHelpers.AppendHalNewNetConnection(sb, netNameString + "-fault", faultTag);
                }
            }
        }
        
        /// <summary>
        /// Serves as the reference of default values in OverlayOnBase; its fault GPIO number 0
        /// passes the non-negative check, so the default carries a Fault.
        /// </summary>
        public static MachineAuxOutputConfig GetDefaultConfig()
        {
            return new MachineAuxOutputConfig(0, 0, false, 0, 0, string.Empty, MachineDeviceOutputEmergencyPolicy.Direct, false, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
            {
                // Returns this same instance rather than a copy.
                return this;
            }

            var defaultConfig = GetDefaultConfig();
            // A base of any other type throws InvalidCastException here.
            var baseAuxOutput = (MachineAuxOutputConfig)baseConfig;
            var userOutputNumber = OverlayHelpers.OverlayOnBase(UserOutputNumber, baseAuxOutput.UserOutputNumber, defaultConfig.UserOutputNumber);
            // Output and Fault are overlaid without a default reference, unlike the scalar
            // properties that follow.
            var output = OverlayHelpers.OverlayOnBase<MachineGpioConfig>(Output, baseAuxOutput.Output);
            var fault = OverlayHelpers.OverlayOnBase<MachineGpioConfig>(Fault, baseAuxOutput.Fault);
            var motionOutputNumber = OverlayHelpers.OverlayOnBase(MotionOutputNumber, baseAuxOutput.MotionOutputNumber, defaultConfig.MotionOutputNumber);
            var netNameOverride = OverlayHelpers.OverlayOnBase(NetNameOverride, baseAuxOutput.NetNameOverride, defaultConfig.NetNameOverride);
            var commandNetOverride = OverlayHelpers.OverlayOnBase(CommandNetOverride, baseAuxOutput.CommandNetOverride, defaultConfig.CommandNetOverride);
            var displayName = OverlayHelpers.OverlayOnBase(DisplayName, baseAuxOutput.DisplayName, defaultConfig.DisplayName);
            var emergencyPolicy = OverlayHelpers.OverlayOnBase(EmergencyPolicy, baseAuxOutput.EmergencyPolicy, defaultConfig.EmergencyPolicy);
            var manualOverrideEnabled = OverlayHelpers.OverlayOnBase(ManualOverrideEnabled, baseAuxOutput.ManualOverrideEnabled, defaultConfig.ManualOverrideEnabled);
            var optionGroup = OverlayHelpers.OverlayOnBase(OptionGroupProp, baseAuxOutput.OptionGroupProp, defaultConfig.OptionGroupProp);
            var optionValue = OverlayHelpers.OverlayOnBase(OptionValueProp, baseAuxOutput.OptionValueProp, defaultConfig.OptionValueProp);
            // Rebuilding through the constructor re-applies trimming and the negative-fault check
            // to the merged values.
            return new MachineAuxOutputConfig(userOutputNumber,
                                              output,
                                              fault,
                                              motionOutputNumber,
                                              netNameOverride,
                                              emergencyPolicy,
                                              manualOverrideEnabled,
                                              displayName,
                                              commandNetOverride,
                                              optionGroup,
                                              optionValue);
        }
    }

    public class MachineAuxOutputConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            // Exact type match only, so derived types are not handled by this converter.
            return objectType == typeof(MachineAuxOutputConfig);
        }

        public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
        {
            var jsonObj = JObject.Load(reader);
            // Missing numbers read as -1, missing GPIO configs as null and missing strings as
            // empty, while the option tags stay null.
            var userOutputNum = jsonObj.ReadProperty("UserOutputNumber", -1);
            var output = jsonObj.ReadProperty<MachineGpioConfig>("Output", null!);
            var fault = jsonObj.ReadProperty<MachineGpioConfig>("Fault", null!);
            var motionOutputNumber = jsonObj.ReadProperty("MotionOutputNumber", -1);
            var netnameOverride = jsonObj.ReadProperty("NetNameOverride", string.Empty);
            var commandNetOverride = jsonObj.ReadProperty("CommandNetOverride", string.Empty);
            var displayName = jsonObj.ReadProperty("DisplayName", string.Empty);
            var optionGroup = jsonObj.ReadProperty<string?>("OptionGroupProp", null);
            var optionValue = jsonObj.ReadProperty<string?>("OptionValueProp", null);
            // Parsing ignores case, so "direct" matches Direct; a value that fails to parse also
            // falls back to Direct.
            if (!Enum.TryParse(jsonObj.ReadProperty("EmergencyPolicy", "Direct"), true, out MachineDeviceOutputEmergencyPolicy emergencyPolicy))
            {
                emergencyPolicy = MachineDeviceOutputEmergencyPolicy.Direct;
            }

            var manualOverrideEnabled = jsonObj.ReadProperty("ManualOverrideEnabled", false);
            // Passing the fault through this constructor turns a missing or negative-numbered
            // Fault into null.
            var returningConfig = new MachineAuxOutputConfig(userOutputNum, output, fault, motionOutputNumber, netnameOverride, emergencyPolicy, manualOverrideEnabled, displayName, commandNetOverride, optionGroup, optionValue);
            return returningConfig;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // Any value that is not a MachineAuxOutputConfig produces no JSON at all.
            var config = value as MachineAuxOutputConfig;
            if (config == null)
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteProperty("UserOutputNumber", config.UserOutputNumber);
            writer.WriteProperty("Output", config.Output, serializer);
            writer.WriteProperty("MotionOutputNumber", config.MotionOutputNumber);
            // Omitted when empty; on read the missing key becomes an empty string, which
            // GetNetName treats like null.
            if (!string.IsNullOrEmpty(config.NetNameOverride.Value))
            {
                writer.WriteProperty("NetNameOverride", config.NetNameOverride);
            }

            if (!string.IsNullOrEmpty(config.CommandNetOverride.Value))
            {
                writer.WriteProperty("CommandNetOverride", config.CommandNetOverride);
            }

            if (!string.IsNullOrEmpty(config.DisplayName.Value))
            {
                writer.WriteProperty("DisplayName", config.DisplayName);
            }

            // Direct is the read-side fallback, so leaving it out round-trips to the same policy.
            if (config.EmergencyPolicy.Value != MachineDeviceOutputEmergencyPolicy.Direct)
            {
                writer.WriteProperty("EmergencyPolicy", config.EmergencyPolicy);
            }

            if (config.ManualOverrideEnabled.Value)
            {
                writer.WriteProperty("ManualOverrideEnabled", config.ManualOverrideEnabled);
            }

            // Empty and null tags are both omitted and read back as null.
            if (!string.IsNullOrEmpty(config.OptionGroup))
            {
                writer.WriteProperty("OptionGroupProp", config.OptionGroupProp);
            }

            if (!string.IsNullOrEmpty(config.OptionValue))
            {
                writer.WriteProperty("OptionValueProp", config.OptionValueProp);
            }

            // Written last and only when present; on read its absence gives null, restoring the
            // same state.
            if (config.Fault != null)
            {
                writer.WriteProperty("Fault", config.Fault, serializer);
            }

            writer.WriteEndObject();
        }
    }
}
