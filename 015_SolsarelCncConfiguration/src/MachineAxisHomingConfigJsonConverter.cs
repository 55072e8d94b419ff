/*
 * Reads and writes MachineAxisHomingConfig as a JSON object with one property per setting, each
 * named after its C# property. ReadJson loads the object, takes each property or its default, and
 * builds the config in one constructor call. WriteJson writes all ten settings and the three GPIO
 * objects under the same names ReadJson reads.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    public class MachineAxisHomingConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineAxisHomingConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObj = JObject.Load(reader);

            double position = jObj.ReadProperty("Position", 0.0);
            double signalOffset = jObj.ReadProperty("SignalOffset", 0.0);
            double latchVel = jObj.ReadProperty("LatchVelocity", 0.0);
            double searchVel = jObj.ReadProperty("SearchVelocity", 0.0);
            double finalVel = jObj.ReadProperty("FinalVelocity", 0.0);
            bool useIndex = jObj.ReadProperty("UseIndex", false);
            bool ignoreLimits = jObj.ReadProperty("IgnoreLimits", false);
            bool isShared = jObj.ReadProperty("IsShared", false);
            // A missing Sequence reads as -1 and a missing IsVolatile as false, unlike
            // GetDefaultConfig, which uses 0 and true. The other settings default to zero or
            // false.
            int sequence = jObj.ReadProperty("Sequence", -1);
            bool isVolatile = jObj.ReadProperty("IsVolatile", false);

            // Absent GPIO objects become null; casting null gives the default its type.
            MachineGpioConfig signalGpio = jObj.ReadProperty("SignalGpio", (MachineGpioConfig)null);
            MachineGpioConfig tandemSignalGpio = jObj.ReadProperty("TandemSignalGpio", (MachineGpioConfig)null);
            MachineGpioConfig indexGpio = jObj.ReadProperty("IndexGpio", (MachineGpioConfig)null);

            // The arguments follow the constructor's order: the five doubles, then useIndex,
            // ignoreLimits, isShared, sequence and isVolatile, then the three GPIO configs.
            MachineAxisHomingConfig retVal = new MachineAxisHomingConfig(position, signalOffset, latchVel, searchVel, finalVel,
                useIndex, ignoreLimits, isShared, sequence, isVolatile, signalGpio, tandemSignalGpio, indexGpio);
            return retVal;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Values that are not homing configs, and null, write nothing, not even an empty
            // object.
            MachineAxisHomingConfig homingConfig = value as MachineAxisHomingConfig;
            if (homingConfig == null)
                return;

            writer.WriteStartObject();
            {
                // Every property is written here, the GPIO ones included, with no null or value
                // checks, unlike the axis converter.
                IniJsonHelpers.WriteProperty(writer, "Position", homingConfig.Position);
                IniJsonHelpers.WriteProperty(writer, "SignalOffset", homingConfig.SignalOffset);
                IniJsonHelpers.WriteProperty(writer, "LatchVelocity", homingConfig.LatchVelocity);
                IniJsonHelpers.WriteProperty(writer, "SearchVelocity", homingConfig.SearchVelocity);
                IniJsonHelpers.WriteProperty(writer, "FinalVelocity", homingConfig.FinalVelocity);
                IniJsonHelpers.WriteProperty(writer, "UseIndex", homingConfig.UseIndex);
                IniJsonHelpers.WriteProperty(writer, "IgnoreLimits", homingConfig.IgnoreLimits);
                IniJsonHelpers.WriteProperty(writer, "IsShared", homingConfig.IsShared);
                IniJsonHelpers.WriteProperty(writer, "Sequence", homingConfig.Sequence);
                IniJsonHelpers.WriteProperty(writer, "IsVolatile", homingConfig.IsVolatile);
                JsonHelpers.WriteProperty(writer, "SignalGpio", homingConfig.SignalGpio, serializer);
                JsonHelpers.WriteProperty(writer, "TandemSignalGpio", homingConfig.TandemSignalGpio, serializer);
                JsonHelpers.WriteProperty(writer, "IndexGpio", homingConfig.IndexGpio, serializer);
            }
            writer.WriteEndObject();
        }
    }
}
