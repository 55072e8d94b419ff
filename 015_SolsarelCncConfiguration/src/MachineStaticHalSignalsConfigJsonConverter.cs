/*
 * Converts MachineStaticHalSignalsConfig to and from JSON. Reading loads the whole object into a
 * JObject and rebuilds the config from its "Signals" list. Writing emits an object with a type
 * property followed by the "Signals" array.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    public class MachineStaticHalSignalsConfigJsonConverter
        : JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
        {
            return (objectType == typeof(MachineStaticHalSignalsConfig));
        }

        public override Object ReadJson(JsonReader reader, Type objectType,
            Object existingValue, JsonSerializer serializer)
        {
            var jobj = JObject.Load(reader);

            // Only "Signals" is read here, so the type property that WriteJson emits is not
            // consulted on the way back in.
            var signals = jobj.ReadList<MachineStaticHalSignalConfig>("Signals");

            var cfg = new MachineStaticHalSignalsConfig(signals);

            return cfg;
        }

        public override void WriteJson(JsonWriter writer, Object value,
            JsonSerializer serializer)
        {
            var cfg = (value as MachineStaticHalSignalsConfig);
            // A null value, or a value of another type, produces no JSON output at all, not even
            // an empty object.
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteTypeProperty<MachineStaticHalSignalsConfig>(cfg);
            writer.WriteArray<MachineStaticHalSignalConfig>("Signals",
                cfg.Signals, serializer);

            writer.WriteEndObject();
        }
    }
}
