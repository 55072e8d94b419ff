/*
 * Converts MachineSystemNcFilesConfig to and from JSON. Only the "Files" array is stored, preceded
 * on write by a type property. ProtectedFiles and ContributedFiles are not written, so after a
 * round trip they start empty.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    public class MachineSystemNcFilesConfigJsonConverter
        : JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
        {
            return (objectType == typeof(MachineSystemNcFilesConfig));
        }

        public override Object ReadJson(JsonReader reader, Type objectType,
            Object existingValue, JsonSerializer serializer)
        {
            var jobj = JObject.Load(reader);

            // The list read here becomes the constructor's files argument. The type property
            // written by WriteJson is not read.
            var files = jobj.ReadList<MachineSystemNcFileConfig>("Files");

            return new MachineSystemNcFilesConfig(files);
        }

        public override void WriteJson(JsonWriter writer, Object value,
            JsonSerializer serializer)
        {
            var cfg = (value as MachineSystemNcFilesConfig);
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteTypeProperty<MachineSystemNcFilesConfig>(cfg);

            if (cfg.Files != null)
            {
                writer.WriteArray<MachineSystemNcFileConfig>("Files",
                    cfg.Files, serializer);
            }

            writer.WriteEndObject();
        }
    }
}
