/*
 * Converts MachineTwinGantryConfig to and from a JSON object with InstanceName and Coordinate
 * keys, and both fall back to an empty string when missing. The value written under InstanceName
 * is the override's value (or empty), and on reading it goes back in as the instance-name
 * override. The object opens with a type property, and nothing is written when the value is not
 * this type.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Configuration
{
    public class MachineTwinGantryConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
            => objectType == typeof(MachineTwinGantryConfig);

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            var instName = JsonHelpers.ReadProperty(jObject, nameof(MachineTwinGantryConfig.InstanceName), string.Empty);
            var coordinate = JsonHelpers.ReadProperty(jObject, nameof(MachineTwinGantryConfig.Coordinate), string.Empty);

            // Arguments are given in constructor order, which is instance name and then
            // coordinate.
            return new MachineTwinGantryConfig(instName, coordinate);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value is not MachineTwinGantryConfig config)
                return;

            writer.WriteStartObject();
            JsonHelpers.WriteTypeProperty<MachineTwinGantryConfig>(writer, config);

            JsonHelpers.WriteProperty<string>(writer, nameof(MachineTwinGantryConfig.InstanceName), config.InstanceName, (JsonSerializer?)null);
            JsonHelpers.WriteProperty<string>(writer, nameof(MachineTwinGantryConfig.Coordinate), config.Coordinate, (JsonSerializer?)null);

            writer.WriteEndObject();
        }
    }
}
