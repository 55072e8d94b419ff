/*
 * Converts ConsumableUsageEntry objects to and from a flat JSON object with Id, Revision,
 * StartTime and EndTime properties. Reading loads the whole object into a JObject and builds the
 * entry through its four-argument constructor. Writing emits the same four property names, so what
 * WriteJson produces is what ReadJson expects.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Tech.Plasma
{
    public class ConsumableUsageEntryJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ConsumableUsageEntry);

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            int id = obj.ReadProperty<int>("Id");
            // An Id of zero or below makes the reader return null instead of an entry.
            if (id <= 0)
            {
                return null;
            }
            int rev = obj.ReadProperty<int>("Revision");
            
            // DateTime.Now is the fallback value for each timestamp, and it is evaluated
            // separately in each call, so the two fallbacks can differ slightly.
            DateTime startTime = obj.ReadProperty<DateTime>("StartTime", DateTime.Now);
            DateTime endTime = obj.ReadProperty<DateTime>("EndTime", DateTime.Now);
            return new ConsumableUsageEntry(id, rev, startTime, endTime);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ConsumableUsageEntry data = value as ConsumableUsageEntry;
            // When value is null the method returns before writing any token.
            if (value == null)
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteProperty("Id", data.Id);
            writer.WriteProperty("Revision", data.Revision);
            writer.WriteProperty("StartTime", data.StartTime);
            writer.WriteProperty("EndTime", data.EndTime);
            writer.WriteEndObject();
        }
    }
}
