/*
 * Deserialization-only converter for IMachineComponentConfig. ReadJson buffers the object, reads
 * its type name and deserializes into the first matching concrete type. Writing is disabled
 * through both CanWrite and WriteJson.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Reads IMachineComponentConfig by looking up the JSON type name in loaded assemblies whose
    /// name starts with "Solsarel.Cnc.Configuration".
    /// </summary>
    public class IMachineComponentConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(IMachineComponentConfig);
        }

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole object is loaded first so that it can be read once for the type name and
            // again for the actual deserialization.
            var jo = JObject.Load(reader);
            var tn = JsonHelpers.ReadTypeProperty(jo);
            // Assemblies are searched in AppDomain order, and the first one that defines the type
            // name wins.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName.StartsWith("Solsarel.Cnc.Configuration")).ToList())
            {
                // Passing false makes GetType return null instead of throwing when the assembly
                // lacks the type.
                var ft = a.GetType(tn, false);
                if (ft != null)
                {
                    return serializer.Deserialize(jo.CreateReader(), ft);
                }
            }
            // An unknown type name yields null rather than an exception.
            return null;
        }
        

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }
    }
}
