/*
 * Reads and writes MachineGpioProbeConfig as a JSON object with one property per setting.
 * WriteJson leaves out each setting that equals its default. ReadJson passes that same default as
 * the fallback for the property, so omitted and default values read back the same. Both sides must
 * use the same property names: the option fields are stored under OptionGroupProp and
 * OptionValueProp, and the GPIO settings go through the serializer as MachineGpioConfig objects.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// JSON handling for <see cref="MachineGpioProbeConfig"/>.
    /// </summary>
    public class MachineGpioProbeConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineGpioProbeConfig);
        }

        /// <summary>
        /// The JSON object is loaded whole so properties can be read in any order. Every field is
        /// then passed positionally to the constructor, so the argument order must match its
        /// parameter list.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            var probeInputGpio = jsonObject.ReadProperty<MachineGpioConfig>(nameof(MachineGpioProbeConfig.ProbeInputGpio), null);
            var probeActivateGpio = jsonObject.ReadProperty<MachineGpioConfig>(nameof(MachineGpioProbeConfig.ProbeActivateGpio), null);
            var overrideGpio = jsonObject.ReadProperty<MachineGpioConfig>(nameof(MachineGpioProbeConfig.OverrideGpio), null);
            var halName = jsonObject.ReadProperty<string>(nameof(MachineGpioProbeConfig.HalName), null);
            var displayName = jsonObject.ReadProperty<string>(nameof(MachineGpioProbeConfig.DisplayName), null);
            var probeIndex = jsonObject.ReadProperty<int>(nameof(MachineGpioProbeConfig.ProbeIndex), MachineGpioProbeConfig.UnsetIndex);
            var enableMCode = jsonObject.ReadProperty<int>(nameof(MachineGpioProbeConfig.EnableMCode), MachineGpioProbeConfig.UnsetIndex);
            var disableMCode = jsonObject.ReadProperty<int>(nameof(MachineGpioProbeConfig.DisableMCode), MachineGpioProbeConfig.UnsetIndex);
            var digitalOutputIndex = jsonObject.ReadProperty<int>(nameof(MachineGpioProbeConfig.DigitalOutputIndex), MachineGpioProbeConfig.UnsetIndex);
            var actuateDigitalOutputIndex = jsonObject.ReadProperty<int>(nameof(MachineGpioProbeConfig.ActuateDigitalOutputIndex), MachineGpioProbeConfig.UnsetIndex);
            // Read by literal name without a fallback, so a missing property yields null; the
            // constructor turns null into an empty list and drops blank entries.
            var contributedCycles = jsonObject["ContributedCycles"]?.ToObject<System.Collections.Generic.List<string>>();
            // Option keys are the property names OptionGroupProp and OptionValueProp, the same
            // names WriteJson writes.
            var optionGroup = jsonObject.ReadProperty<string>(nameof(MachineGpioProbeConfig.OptionGroupProp), null);
            var optionValue = jsonObject.ReadProperty<string>(nameof(MachineGpioProbeConfig.OptionValueProp), null);
            ProbeRole role;
            // Role is stored as its enum name and parsed ignoring case. Text that does not parse
            // falls back to ProbeRole.None instead of failing the load, and the emergency policy
            // below is handled the same way with Direct.
            if (!Enum.TryParse(jsonObject.ReadProperty<string>("Role", ProbeRole.None.ToString()), true, out role))
                role = ProbeRole.None;
            MachineDeviceOutputEmergencyPolicy activationEmergencyPolicy;
            if (!Enum.TryParse(jsonObject.ReadProperty<string>(nameof(MachineGpioProbeConfig.ActivationEmergencyPolicy), MachineDeviceOutputEmergencyPolicy.Direct.ToString()), true, out activationEmergencyPolicy))
                activationEmergencyPolicy = MachineDeviceOutputEmergencyPolicy.Direct;
            var activationManualOverrideEnabled = jsonObject.ReadProperty<bool>(nameof(MachineGpioProbeConfig.ActivationManualOverrideEnabled), false);
            // Falls back to DefaultActivationDwellSeconds, so a config without this property gets
            // 0.15 seconds.
            var activationDwellSeconds = jsonObject.ReadProperty<double>(nameof(MachineGpioProbeConfig.ActivationDwellSeconds),
                MachineGpioProbeConfig.DefaultActivationDwellSeconds);
            return new MachineGpioProbeConfig(
                probeInputGpio,
                probeActivateGpio,
                overrideGpio,
                halName,
                displayName,
                probeIndex,
                enableMCode,
                disableMCode,
                digitalOutputIndex,
                actuateDigitalOutputIndex,
                contributedCycles,
                optionGroup,
                optionValue,
                role,
                activationEmergencyPolicy,
                activationManualOverrideEnabled,
                activationDwellSeconds);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var probe = value as MachineGpioProbeConfig;
            // A value that is not a MachineGpioProbeConfig writes nothing at all, not even an
            // empty object.
            if (probe == null)
                return;

            writer.WriteStartObject();
            writer.WriteTypeProperty(probe);

            // An empty HalName is omitted, and ReadJson then restores null rather than an empty
            // string; HalSafeName treats both the same.
            if (!string.IsNullOrEmpty(probe.HalName))
            {
                writer.WritePropertyName(nameof(probe.HalName));
                writer.WriteValue(probe.HalName);
            }

            if (!string.IsNullOrEmpty(probe.DisplayName))
            {
                writer.WritePropertyName(nameof(probe.DisplayName));
                writer.WriteValue(probe.DisplayName);
            }

            // Each integer field is written only when it differs from UnsetIndex, matching the
            // UnsetIndex fallbacks in ReadJson.
            if (probe.ProbeIndex != MachineGpioProbeConfig.UnsetIndex)
            {
                writer.WritePropertyName(nameof(probe.ProbeIndex));
                writer.WriteValue(probe.ProbeIndex);
            }

            if (probe.EnableMCode != MachineGpioProbeConfig.UnsetIndex)
            {
                writer.WritePropertyName(nameof(probe.EnableMCode));
                writer.WriteValue(probe.EnableMCode);
            }

            if (probe.DisableMCode != MachineGpioProbeConfig.UnsetIndex)
            {
                writer.WritePropertyName(nameof(probe.DisableMCode));
                writer.WriteValue(probe.DisableMCode);
            }

            if (probe.DigitalOutputIndex != MachineGpioProbeConfig.UnsetIndex)
            {
                writer.WritePropertyName(nameof(probe.DigitalOutputIndex));
                writer.WriteValue(probe.DigitalOutputIndex);
            }

            if (probe.ActuateDigitalOutputIndex != MachineGpioProbeConfig.UnsetIndex)
            {
                writer.WritePropertyName(nameof(probe.ActuateDigitalOutputIndex));
                writer.WriteValue(probe.ActuateDigitalOutputIndex);
            }

            // The property name matches the literal "ContributedCycles" read by ReadJson; an empty
            // list is not written.
            if (probe.ContributedCycles != null && probe.ContributedCycles.Count > 0)
            {
                writer.WritePropertyName(nameof(probe.ContributedCycles));
                serializer.Serialize(writer, probe.ContributedCycles);
            }

            // Enums are written as names, which ReadJson parses back with Enum.TryParse.
            if (probe.Role.Value != ProbeRole.None)
            {
                writer.WritePropertyName("Role");
                writer.WriteValue(probe.Role.Value.ToString());
            }

            if (probe.ActivationEmergencyPolicy.Value != MachineDeviceOutputEmergencyPolicy.Direct)
            {
                writer.WritePropertyName(nameof(probe.ActivationEmergencyPolicy));
                writer.WriteValue(probe.ActivationEmergencyPolicy.Value.ToString());
            }

            if (probe.ActivationManualOverrideEnabled.Value)
            {
                writer.WriteProperty(nameof(probe.ActivationManualOverrideEnabled), probe.ActivationManualOverrideEnabled);
            }

            // Compared with a 1e-6 tolerance so that a value differing from 0.15 only by rounding
            // is left out; 0.2 is written, but 0.1500000001 is not.
            if (Math.Abs(probe.ActivationDwellSeconds.Value - MachineGpioProbeConfig.DefaultActivationDwellSeconds) > 1e-6)
            {
                writer.WriteProperty(nameof(probe.ActivationDwellSeconds), probe.ActivationDwellSeconds);
            }

            if (!string.IsNullOrEmpty(probe.OptionGroup))
            {
                writer.WriteProperty(nameof(probe.OptionGroupProp), probe.OptionGroupProp);
            }

            if (!string.IsNullOrEmpty(probe.OptionValue))
            {
                writer.WriteProperty(nameof(probe.OptionValueProp), probe.OptionValueProp);
            }

            // Both main GPIOs are written even when null, while OverrideGpio is written only when
            // set, so a missing OverrideGpio reads back as null.
            writer.WriteProperty(nameof(probe.ProbeInputGpio), probe.ProbeInputGpio, serializer);
            writer.WriteProperty(nameof(probe.ProbeActivateGpio), probe.ProbeActivateGpio, serializer);
            if (probe.OverrideGpio != null)
            {
                writer.WriteProperty(nameof(probe.OverrideGpio), probe.OverrideGpio, serializer);
            }

            writer.WriteEndObject();
        }
    }
}
