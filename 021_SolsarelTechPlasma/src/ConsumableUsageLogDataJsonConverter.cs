/*
 * Serialises ConsumableUsageLogData as an object holding its full type name, a format version and
 * an Entries array. On read it checks the type name and then the version before it rebuilds the
 * entries. Entry elements are written through the serializer and read through ReadList, so each
 * one uses whatever conversion PlasmaConsumableUsage has.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Tech.Plasma
{
    public class ConsumableUsageLogDataJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ConsumableUsageLogData);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var data = value as ConsumableUsageLogData;
            writer.WriteStartObject();
            writer.WriteProperty("TypeString", data.TypeString);
            writer.WriteProperty("Version", data.Version);
            writer.WriteArray<PlasmaConsumableUsage>("Entries", data.Entries, serializer);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            var typeString = obj.ReadProperty("TypeString", string.Empty);
            // Because the fallback is string.Empty, an object with no TypeString can never match
            // the full type name and is rejected.
            if (typeString != typeof(ConsumableUsageLogData).FullName)
            {
                throw new JsonSerializationException("Unsupported type found");
            }
            // A missing Version falls back to double.MaxValue, which is greater than FILE_VERSION
            // (1.0), so it is rejected. Stored versions of 1.0 or lower, such as 0.5, are
            // accepted.
            double version = obj.ReadProperty("Version", double.MaxValue);
            if (version > ConsumableUsageLogData.FILE_VERSION)
            {
                throw new JsonSerializationException("Unsupported file version");
            }

            ConsumableUsageLogData data = new ConsumableUsageLogData();
            // Entries is optional. Without it the log is returned with an empty list.
            if (obj.TryGetValue("Entries", out var list))
			{
				foreach (var entry in obj.ReadList<PlasmaConsumableUsage>("Entries"))
				{
                    data.Entries.Add(entry);
				}
			}
            return data;
        }
    }
}
