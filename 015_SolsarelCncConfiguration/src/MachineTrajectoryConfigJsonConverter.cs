/*
 * Converts MachineTrajectoryConfig to and from JSON with Newtonsoft.Json. ReadJson loads the whole
 * object into a JObject and reads each value by name through JsonHelpers.ReadProperty, then passes
 * them all to the constructor. WriteJson emits a single object that opens with a type property and
 * then holds the trajectory values. Both directions take their keys from nameof on the same
 * properties, so renaming a property changes the JSON key on both sides at once.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using System;

namespace Solsarel.Cnc.Configuration
{
    public class MachineTrajectoryConfigJsonConverter : JsonConverter
    {
        /// <summary>
        /// Matches only the exact type, so a subclass of MachineTrajectoryConfig is not handled by
        /// this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
            => objectType == typeof(MachineTrajectoryConfig);

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // Loading the full JObject consumes the reader's whole object token, so properties can
            // then be looked up by name in any order.
            var jObject = JObject.Load(reader);
            // Each read passes a fallback: 0.0 for doubles, string.Empty for strings and 0 for
            // ints.
            var cycleTime = JsonHelpers.ReadProperty(jObject, nameof(MachineTrajectoryConfig.CycleTime), 0.0);
            var maxVel = JsonHelpers.ReadProperty(jObject, nameof(MachineTrajectoryConfig.MaxVelocity), 0.0);
            var defVel = JsonHelpers.ReadProperty(jObject, nameof(MachineTrajectoryConfig.DefaultVelocity), 0.0);
            var linUnits = JsonHelpers.ReadProperty(jObject, nameof(MachineTrajectoryConfig.LinearUnits), string.Empty);
            var angUnits = JsonHelpers.ReadProperty(jObject, nameof(MachineTrajectoryConfig.AngularUnits), string.Empty);
            var opt = JsonHelpers.ReadProperty(jObject, nameof(MachineTrajectoryConfig.ArcBlendOptimizationDepth), 0);
            var gap = JsonHelpers.ReadProperty(jObject, nameof(MachineTrajectoryConfig.ArcBlendGapCycles), 0);
            var freq = JsonHelpers.ReadProperty(jObject, nameof(MachineTrajectoryConfig.ArcBlendRampFrequency), 0.0);

            // Arguments are positional, so their order must track the constructor's parameter
            // order; swapping two doubles here would not fail to compile.
            return new MachineTrajectoryConfig(cycleTime, maxVel, defVel, linUnits, angUnits, opt, gap, freq);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // For null or any other type, nothing at all is written to the writer.
            if (value is not MachineTrajectoryConfig config)
                return;

            writer.WriteStartObject();
            // The type property is written first, directly after the opening brace and before the
            // value properties.
            JsonHelpers.WriteTypeProperty<MachineTrajectoryConfig>(writer, config);

            // Every call passes null as the last argument to IniJsonHelpers.WriteProperty, with
            // the type argument matching the property's type.
            IniJsonHelpers.WriteProperty<double>(writer, nameof(MachineTrajectoryConfig.CycleTime), config.CycleTime, null);
            IniJsonHelpers.WriteProperty<double>(writer, nameof(MachineTrajectoryConfig.MaxVelocity), config.MaxVelocity, null);
            IniJsonHelpers.WriteProperty<double>(writer, nameof(MachineTrajectoryConfig.DefaultVelocity), config.DefaultVelocity, null);
            IniJsonHelpers.WriteProperty<string>(writer, nameof(MachineTrajectoryConfig.LinearUnits), config.LinearUnits, null);
            IniJsonHelpers.WriteProperty<string>(writer, nameof(MachineTrajectoryConfig.AngularUnits), config.AngularUnits, null);
            IniJsonHelpers.WriteProperty<bool>(writer, nameof(MachineTrajectoryConfig.ArcBlendEnable), config.ArcBlendEnable, null);
            IniJsonHelpers.WriteProperty<bool>(writer, nameof(MachineTrajectoryConfig.ArcBlendFallbackEnable), config.ArcBlendFallbackEnable, null);
            IniJsonHelpers.WriteProperty<int>(writer, nameof(MachineTrajectoryConfig.ArcBlendOptimizationDepth), config.ArcBlendOptimizationDepth, null);
            IniJsonHelpers.WriteProperty<int>(writer, nameof(MachineTrajectoryConfig.ArcBlendGapCycles), config.ArcBlendGapCycles, null);
            IniJsonHelpers.WriteProperty<double>(writer, nameof(MachineTrajectoryConfig.ArcBlendRampFrequency), config.ArcBlendRampFrequency, null);

            writer.WriteEndObject();
        }
    }
}
