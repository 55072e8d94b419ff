/*
 * Converts MachineTaskConfig to and from JSON, storing a type property and CycleTime only. Task is
 * not persisted because the constructor always sets it.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    public class MachineTaskConfigJsonConverter
        : JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
        {
            return (objectType == typeof(MachineTaskConfig));
        }

        public override Object ReadJson(JsonReader reader, Type objectType,
            Object existingValue, JsonSerializer serializer)
        {
            var jobj = JObject.Load(reader);

            // A missing key gives 0.0, not the 0.01 used by GetDefaultConfig.
            var cycletime = jobj.ReadProperty<Double>("CycleTime", 0.0);

            var cfg = new MachineTaskConfig(cycletime);

            return cfg;
        }

        public override void WriteJson(JsonWriter writer, Object value,
            JsonSerializer serializer)
        {
            // A null value, or a value of another type, produces no output.
            var cfg = (value as MachineTaskConfig);
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteTypeProperty<MachineTaskConfig>(cfg);

            // Only the cycle time is written, since it is the only value ReadJson passes back into
            // the constructor.
            writer.WriteProperty("CycleTime", cfg.CycleTime);

            writer.WriteEndObject();
        }
    }
}
