/*
 * Converts MachineOptionGroupsConfig to and from a JSON object that holds only a Groups array.
 */
using System;
using System.Linq;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Solsarel.Cnc.Configuration
{
    public class MachineOptionGroupsConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineOptionGroupsConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jobject = JObject.Load(reader);
            // The groups list, which may be null if the key is absent, goes straight to the
            // constructor, and the constructor accepts null.
            var groups = JsonHelpers.ReadList<MachineOptionGroupConfig>(jobject, nameof(MachineOptionGroupsConfig.Groups));
            var config = new MachineOptionGroupsConfig(groups);
            return config;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var config = value as MachineOptionGroupsConfig;
            if (config == null) return;
            // No type property is written here, unlike the motion and optional component
            // converters.
            writer.WriteStartObject();
            // With no groups, the result is an empty JSON object.
            if (config.Groups != null && config.Groups.Any())
            {
                JsonHelpers.WriteArray(writer, nameof(config.Groups), config.Groups, serializer);
            }
            writer.WriteEndObject();
        }
    }
}
