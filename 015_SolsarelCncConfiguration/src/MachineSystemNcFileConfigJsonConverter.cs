/*
 * Converts MachineSystemNcFileConfig to and from JSON as a flat object with "Filename",
 * "OverrideBase" and "FileContents". No type property is written or read.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    public class MachineSystemNcFileConfigJsonConverter
        : JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
        {
            return (objectType == typeof(MachineSystemNcFileConfig));
        }

        public override Object ReadJson(JsonReader reader, Type objectType,
            Object existingValue, JsonSerializer serializer)
        {
            var jobj = JObject.Load(reader);
            // Each missing key falls back independently. Filename and contents become empty
            // strings, and OverrideBase becomes false. This differs from GetDefaultConfig, which
            // names the file "New NC File".
            var filename = jobj.ReadProperty<String>("Filename", String.Empty);
            // The generic type is inferred from the default argument: false gives Boolean and
            // String.Empty gives String.
            var overrideBase = jobj.ReadProperty("OverrideBase", false);
            var fileContents = jobj.ReadProperty("FileContents", String.Empty);

            return new MachineSystemNcFileConfig(filename, overrideBase, 
                fileContents);
        }

        public override void WriteJson(JsonWriter writer, Object value,
            JsonSerializer serializer)
        {
            // A null value, or one of another type, writes nothing, so the enclosing array or
            // property may be left without a value.
            var cfg = (value as MachineSystemNcFileConfig);
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteProperty<String>("Filename", cfg.Filename);
            writer.WriteProperty("OverrideBase", cfg.OverrideBase);
            writer.WriteProperty("FileContents", cfg.FileContents);

            writer.WriteEndObject();
        }
    }
}
