/*
 * Reads a material property by property and rebuilds its gauge table as an in-memory unique-entity
 * repository; writes the same properties back with name and abbreviation trimmed. A missing, zero
 * or negative Id makes the reader return null instead of a material.
 */
using System;
using System.Collections.Generic;
using Solsarel.Core;
using Solsarel.Core.Unique;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Reads and writes one material with its gauge table. A material stored without a gauge table
    /// gets the default table of its abbreviation (MS, SS or AL), or an empty one.
    /// </summary>
    public class MaterialJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Material);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            int id = obj.ReadProperty("Id", 0);
            // No other property is read for such an object.
            if (id <= 0)
            {
                return null;
            }

            int rev = obj.ReadProperty("Revision", 0);
            string name = obj.ReadProperty("Name", string.Empty);
            string abbreviation = obj.ReadProperty("Abbreviation", string.Empty);

            var gauges = new InMemoryUniqueEntityRepository<MaterialGauge>();
            JToken gaugeToken;
            // Only a missing GaugeTable property falls back to a default; a stored empty array
            // stays empty.
            if (!obj.TryGetValue("GaugeTable", out gaugeToken))
            {
                gaugeToken = GetDefaultGaugeTable(abbreviation);
            }
            // Anything that is not an array, such as a JSON null or an abbreviation with no
            // default, leaves the gauge repository empty.
            if (gaugeToken is JArray gaugeArray)
            {
                foreach (var gauge in gaugeArray.ToObject<List<MaterialGauge>>())
                {
                    gauges.AddOrUpdate(gauge);
                }
            }

            return new Material(id, rev, name, abbreviation, gauges);
        }

        private static JToken GetDefaultGaugeTable(string abbreviation)
        {
            if (abbreviation.CompareLowerNoWhitespace("MS")) return JArray.Parse(Material.DEFAULT_MS_GAUGE_TABLE);
            if (abbreviation.CompareLowerNoWhitespace("SS")) return JArray.Parse(Material.DEFAULT_SS_GAUGE_TABLE);
            if (abbreviation.CompareLowerNoWhitespace("AL")) return JArray.Parse(Material.DEFAULT_AL_GAUGE_TABLE);
            // Any other abbreviation has no default table.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is Material material)) return;

            writer.WriteStartObject();
            writer.WriteProperty("Id", material.Id);
            writer.WriteProperty("Revision", material.Revision);
            writer.WriteProperty("Name", material.Name?.Trim());
            writer.WriteProperty("Abbreviation", material.Abbreviation?.Trim());
            // A null gauge table is left out, so reading it back gives the default table for its
            // abbreviation.
            if (material.GaugeTable != null)
            {
                writer.WritePropertyName("GaugeTable");
                serializer.Serialize(writer, material.GaugeTable.Entities.Items);
            }
            writer.WriteEndObject();
        }
    }
}
