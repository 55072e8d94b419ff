/*
 * Describes one position-dependent output as a HAL module instance, named by its trimmed instance
 * name, with a single function on servo-thread. AppendHalEntry joins that instance's pins to nets
 * named from the lowercased instance name and from a one-letter axis prefix. It also wires the
 * output GPIO through the device-output helper and, when one is set, the fault GPIO. OverlayOnBase
 * merges a config over a base one, falling back to GetDefaultConfig values, and builds a new
 * instance so the constructor's rules apply again. The JSON converter further down always writes
 * four properties and leaves out the others when they hold their default-looking values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    [Newtonsoft.Json.JsonConverter(typeof(MachinePositionDependentOutputConfigJsonConverter))]
    public class MachinePositionDependentOutputConfig
        : IHalInstancedModule, IOverlayableConfig
    {
        #region IHalInstancedModule Members

        public string ModuleName => "pos_dep_out";

        /// <summary>
        /// InstancePrefix, GetInstanceName and InstanceName all resolve to the same string, so the
        /// argument of GetInstanceName is ignored.
        /// </summary>
        public string InstancePrefix => InstanceName;

        public string GetInstanceName(object arg)
        {
            return InstanceName;
        }

        /// <summary>
        /// A null override gives an empty name. The constructor has already trimmed the value, so "
        /// pdo1 " becomes "pdo1".
        /// </summary>
        public string InstanceName => InstanceNameOverride.Value ?? string.Empty;

        public TitledProperty<int> AxisIndex { get; }

        public TitledProperty<int> Priority { get; }

        public MachineGpioConfig Output { get; }

        public MachineGpioConfig Fault { get; }

        public TitledProperty<string> InstanceNameOverride { get; }

        public TitledProperty<string> DisplayName { get; }

        public TitledProperty<string> ForceNetName { get; }

        public TitledProperty<MachinePositionDependentOutputForceValue> ForceValue { get; }

        public TitledProperty<MachineDeviceOutputEmergencyPolicy> EmergencyPolicy { get; }

        public TitledProperty<bool> ManualOverrideEnabled { get; }

        /// <summary>
        /// Holds exactly one entry, added by the constructor.
        /// </summary>
        public IEnumerable<MachineHalFunctConfig> Functions => funcs_;

        /// <summary>
        /// Nothing in this class adds to depends_, so this sequence is always empty.
        /// </summary>
        public IEnumerable<Type> Depends => depends_;

        #endregion IHalInstancedModule Members

        /// <summary>
        /// Every property is wrapped in a TitledProperty with a display title. The function entry
        /// is built from the final Priority, so a Priority changed through the property afterwards
        /// does not move it.
        /// </summary>
        public MachinePositionDependentOutputConfig(
            int axisIndex,
            int priority,
            MachineGpioConfig output,
            MachineGpioConfig fault,
            string instanceNameOverride,
            string forceNetName,
            MachinePositionDependentOutputForceValue forceValue,
            MachineDeviceOutputEmergencyPolicy emergencyPolicy = MachineDeviceOutputEmergencyPolicy.Direct,
            bool manualOverrideEnabled = false,
            string displayName = null
        )
        {
            AxisIndex = new TitledProperty<int>("Axis Index", axisIndex);
            Priority = new TitledProperty<int>("Function Priority", priority);
            Output = output;

            // A fault GPIO with a negative GpioNum is treated as absent and Fault stays null. For
            // example, GpioNum -1 means no fault net in the HAL output and no Fault property in
            // JSON.
            if ((fault != null)
                && (fault.GpioNum.Value >= 0))
            {
                Fault = fault;
            }
            // Both names are trimmed, but ForceNetName is stored as given.
            InstanceNameOverride = new TitledProperty<string>("Instance Name Override", instanceNameOverride?.Trim());
            DisplayName = new TitledProperty<string>("Display Name", displayName?.Trim());
            ForceValue = new TitledProperty<MachinePositionDependentOutputForceValue>("Force Value", forceValue);
            ForceNetName = new TitledProperty<string>("Force Net Name Override", forceNetName);
            EmergencyPolicy = new TitledProperty<MachineDeviceOutputEmergencyPolicy>("Emergency Policy", emergencyPolicy);
            ManualOverrideEnabled = new TitledProperty<bool>("Manual Override Enabled", manualOverrideEnabled);

            // The thread slot is 250 plus the priority. Priority 5 gives 255, and the -1 that
            // ReadJson uses for a missing Priority gives 249.
            funcs_.Add(new MachineHalFunctConfig("funct", "servo-thread", 250 + Priority.Value));
        }

        /// <summary>
        /// Emits one "newinst" line with the fixed module name "pos_dep_out" and the instance name.
        /// </summary>
        public void AppendHalModuleInstantiate(
            StringBuilder sb, IEnumerable<ConfigKvp> opts
        )
        {
            sb.AppendUnixLine(
                $"newinst {ModuleName} {InstanceName}"
            );
        }

        /// <summary>
        /// Pins are addressed as "{InstanceName}.pin" with the name's original case, while the nets
        /// use the lowercased form. So instance "PDO1" joins net "pdo1-center" to pin
        /// "PDO1.off-center".
        /// </summary>
        public void AppendHalEntry(
            StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts
        )
        {
            var prefix = InstanceName.ToLowerInvariant();

            // The axis letter picks the per-axis nets. AxisIndex 2 gives "z", so the nets are
            // z-en, z-homing and z-joint-pos-cmd.
            var axisPrefix = GetAxisPrefix(AxisIndex.Value);

            sb.AppendIniComment($"Position Dependent Output - {InstanceName}");

            HalHelpers.AppendHalNetConnection(
                sb, $"{prefix}-center", $"{InstanceName}.off-center"
            );
            HalHelpers.AppendHalNetConnection(
                sb, $"{prefix}-off-neg", $"{InstanceName}.off-diff-neg"
            );
            HalHelpers.AppendHalNetConnection(
                sb, $"{prefix}-off-pos", $"{InstanceName}.off-diff-pos"
            );
            HalHelpers.AppendHalNetConnection(
                sb, $"{prefix}-force-val", $"{InstanceName}.force-val"
            );

            // The axis enable net feeds the instance's safety input.
            HalHelpers.AppendHalNetConnection(
                sb, $"{axisPrefix}-en", $"{InstanceName}.safety-in"
            );

            // The output GPIO's own HAL config is appended even when no GPIO instance is found.
            // The device-output wiring below is skipped in that case.
            var outputGpioTag = commonComponents.GetGpioInstance(Output);
            Output.AppendHalConfig(sb, outputGpioTag);
            if (outputGpioTag != null)
            {
                DeviceOutputHal.AppendDeviceOutput(
                    sb,
                    $"{prefix}-out",
                    $"{InstanceName}.out-en",
                    Output.GetHalGpioTag(outputGpioTag, -1),
                    EmergencyPolicy.Value,
                    commonComponents.DeviceOutputs,
                    manualOverrideEnabled: ManualOverrideEnabled.Value
                );
            }

            // With no force net name given, the force pin goes onto the axis homing net through
            // AppendHalNewNetConnection. Otherwise it joins the named net through
            // AppendHalNetConnection.
            if (String.IsNullOrEmpty(ForceNetName.Value))
            {
                HalHelpers.AppendHalNewNetConnection(
                    sb, $"{axisPrefix}-homing", $"{InstanceName}.force"
                );
            }
            else
            {
                HalHelpers.AppendHalNetConnection(
                    sb, $"{ForceNetName.Value}", $"{InstanceName}.force"
                );
            }
            HalHelpers.AppendHalNetConnection(
                sb, $"{axisPrefix}-joint-pos-cmd", $"{InstanceName}.axis-pos"
            );

            // Fault is null unless the constructor accepted it, so this block runs only for a
            // fault with a non-negative GpioNum.
            if (Fault != null)
            {
                var faultGpioTag = commonComponents.GetGpioInstance(Fault);
                Fault.AppendHalConfig(sb, faultGpioTag);
                if (faultGpioTag != null)
                {
                    HalHelpers.AppendHalNewNetConnection(
                        sb, $"{prefix}-fault", Fault.GetHalGpioTag(faultGpioTag, -1)
                    );
                }
            }
        }

        /// <summary>
        /// Zero axis and priority, empty names, Direct policy and manual override off. This is the
        /// fallback set that OverlayOnBase compares against.
        /// </summary>
        public static MachinePositionDependentOutputConfig GetDefaultConfig()
        {
            return new MachinePositionDependentOutputConfig(
                axisIndex: 0,
                priority: 0,
                output: new MachineGpioConfig(0, true, false, string.Empty),
                fault: new MachineGpioConfig(0, false, false, string.Empty),
                instanceNameOverride: string.Empty,
                forceNetName: string.Empty,
                forceValue: MachinePositionDependentOutputForceValue.False,
                emergencyPolicy: MachineDeviceOutputEmergencyPolicy.Direct,
                manualOverrideEnabled: false,
                displayName: string.Empty
            );
        }

        /// <summary>
        /// A null base returns this same instance, not a copy.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
            {
                return this;
            }

            var defaultCfg = GetDefaultConfig();
            // A non-null base of another type makes this cast throw an InvalidCastException.
            var baseCfg = ((MachinePositionDependentOutputConfig)baseConfig);

            var overlayAxisIndex = OverlayHelpers.OverlayOnBase(AxisIndex, baseCfg.AxisIndex, defaultCfg.AxisIndex);
            var overlayPriority = OverlayHelpers.OverlayOnBase(Priority, baseCfg.Priority, defaultCfg.Priority);
            // Output and Fault are overlaid without a default value, unlike the TitledProperty
            // members.
            var overlayOutput = OverlayHelpers.OverlayOnBase(Output, baseCfg.Output);
            var overlayFault = OverlayHelpers.OverlayOnBase(Fault, baseCfg.Fault);
            var overlayInstanceNameOverride = OverlayHelpers.OverlayOnBase(InstanceNameOverride, baseCfg.InstanceNameOverride, defaultCfg.InstanceNameOverride);
            var overlayDisplayName             = OverlayHelpers.OverlayOnBase(DisplayName, baseCfg.DisplayName, defaultCfg.DisplayName);

            // Building a fresh instance re-runs the constructor, so the merged names are trimmed
            // again and the merged fault is filtered by GpioNum again.
            return new MachinePositionDependentOutputConfig(
                overlayAxisIndex,
                overlayPriority,
                overlayOutput,
                overlayFault,
                overlayInstanceNameOverride,
                OverlayHelpers.OverlayOnBase(ForceNetName, baseCfg.ForceNetName, defaultCfg.ForceNetName),
                OverlayHelpers.OverlayOnBase(ForceValue, baseCfg.ForceValue, defaultCfg.ForceValue),
                OverlayHelpers.OverlayOnBase(EmergencyPolicy, baseCfg.EmergencyPolicy, defaultCfg.EmergencyPolicy),
                OverlayHelpers.OverlayOnBase(ManualOverrideEnabled, baseCfg.ManualOverrideEnabled, defaultCfg.ManualOverrideEnabled),
                overlayDisplayName
            );
        }

        /// <summary>
        /// Maps joint indexes 0 to 8 onto the letters x, y, z, a, b, c, u, v, w.
        /// </summary>
        private static string GetAxisPrefix(int index)
        {
            switch (index)
            {
                case 0:
                    return "x";
                case 1:
                    return "y";
                case 2:
                    return "z";
                case 3:
                    return "a";
                case 4:
                    return "b";
                case 5:
                    return "c";
                case 6:
                    return "u";
                case 7:
                    return "v";
                case 8:
                    return "w";
            }
            // Any other index, including the -1 that ReadJson uses for a missing AxisIndex, falls
            // back to "x".
            return "x";
        }

        private readonly List<MachineHalFunctConfig> funcs_ = new List<MachineHalFunctConfig>();

        private readonly List<Type> depends_ = new List<Type>();
    }

    /// <summary>
    /// Reads every property by name with a fallback and passes them to the constructor. Writes the
    /// mandatory four properties, then the optional ones only when set.
    /// </summary>
    public class MachinePositionDependentOutputConfigJsonConverter
        : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Solsarel.Cnc.Configuration.MachinePositionDependentOutputConfig));
        }

        public override object ReadJson(
            JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer
        )
        {
            var jsonObject = JObject.Load(reader);

            // A missing AxisIndex or Priority reads as -1.
            var axisIdx = JsonHelpers.ReadProperty<int>(jsonObject, "AxisIndex", -1);
            var pri = JsonHelpers.ReadProperty<int>(jsonObject, "Priority", -1);
            var output = JsonHelpers.ReadProperty<MachineGpioConfig>(jsonObject, "Output", null);
            var fault = JsonHelpers.ReadProperty<MachineGpioConfig>(jsonObject, "Fault", null);
            // Both enums are read as plain integers and cast. A missing ForceValue gives 0, and a
            // missing EmergencyPolicy gives -1.
            var forceValueInt = JsonHelpers.ReadProperty<int>(jsonObject, "ForceValue", 0);
            var emergencyPolicyInt = JsonHelpers.ReadProperty<int>(jsonObject, nameof(MachinePositionDependentOutputConfig.EmergencyPolicy), -1);
            var manualOverrideEnabled = JsonHelpers.ReadProperty<bool>(jsonObject, nameof(MachinePositionDependentOutputConfig.ManualOverrideEnabled), false);
            var instanceNameOverride = JsonHelpers.ReadProperty<string>(jsonObject, "InstanceNameOverride", string.Empty);
            var displayName = JsonHelpers.ReadProperty<string>(jsonObject, "DisplayName", string.Empty);
            var forceNetName = JsonHelpers.ReadProperty<string>(jsonObject, "ForceNetName", string.Empty);

            // Going through the constructor means a fault read with a negative GpioNum is dropped
            // here too.
            return new MachinePositionDependentOutputConfig(axisIdx, pri, output, fault, instanceNameOverride, forceNetName, (MachinePositionDependentOutputForceValue)forceValueInt, (MachineDeviceOutputEmergencyPolicy)emergencyPolicyInt, manualOverrideEnabled, displayName);
        }

        public override void WriteJson(
            JsonWriter writer, object value, JsonSerializer serializer
        )
        {
            var oa = (value as MachinePositionDependentOutputConfig);
            // A null value, or one of another type, writes nothing, not even an empty object.
            if (oa == null)
            {
                return;
            }

            writer.WriteStartObject();

            // AxisIndex, Priority, Output and ForceValue are always written. Only Output takes the
            // serializer, since it is a nested config object.
            JsonHelpers.WriteProperty<int>(
                writer, nameof(MachinePositionDependentOutputConfig.AxisIndex), oa.AxisIndex, null
            );
            JsonHelpers.WriteProperty<int>(
                writer, nameof(MachinePositionDependentOutputConfig.Priority), oa.Priority, null
            );
            JsonHelpers.WriteProperty<MachineGpioConfig>(
                writer, nameof(MachinePositionDependentOutputConfig.Output), oa.Output, serializer
            );
            JsonHelpers.WriteProperty<MachinePositionDependentOutputForceValue>(
                writer, nameof(MachinePositionDependentOutputConfig.ForceValue), oa.ForceValue, null
            );
            // Direct is the constructor's default policy and is left out of the JSON.
            if (oa.EmergencyPolicy.Value != MachineDeviceOutputEmergencyPolicy.Direct)
            {
                JsonHelpers.WriteProperty<MachineDeviceOutputEmergencyPolicy>(
                    writer, nameof(MachinePositionDependentOutputConfig.EmergencyPolicy), oa.EmergencyPolicy, null
                );
            }
            // Only a true value is written, which matches the false fallback in ReadJson.
            if (oa.ManualOverrideEnabled.Value)
            {
                JsonHelpers.WriteProperty<bool>(
                    writer, nameof(MachinePositionDependentOutputConfig.ManualOverrideEnabled), oa.ManualOverrideEnabled, null
                );
            }
            if (oa.Fault != null)
            {
                JsonHelpers.WriteProperty<MachineGpioConfig>(
                    writer, nameof(MachinePositionDependentOutputConfig.Fault), oa.Fault, serializer
                );
            }
            // Null or empty strings are left out, and ReadJson restores them as empty strings.
            if (!String.IsNullOrEmpty(oa.InstanceNameOverride?.Value))
            {
                JsonHelpers.WriteProperty<string>(
                    writer, nameof(MachinePositionDependentOutputConfig.InstanceNameOverride), oa.InstanceNameOverride, null
                );
            }
            if (!String.IsNullOrEmpty(oa.DisplayName?.Value))
            {
                JsonHelpers.WriteProperty<string>(
                    writer, nameof(MachinePositionDependentOutputConfig.DisplayName), oa.DisplayName, null
                );
            }
            if (!String.IsNullOrEmpty(oa.ForceNetName?.Value))
            {
                JsonHelpers.WriteProperty<string>(
                    writer, nameof(MachinePositionDependentOutputConfig.ForceNetName), oa.ForceNetName, null
                );
            }

            writer.WriteEndObject();
        }
    }
}
