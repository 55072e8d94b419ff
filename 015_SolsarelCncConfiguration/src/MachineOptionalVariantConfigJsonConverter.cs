/*
 * Converts MachineOptionalVariantConfig to and from a JSON object with Key, DisplayName and
 * Members. No type property is written.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Solsarel.Cnc.Configuration
{
    public class MachineOptionalVariantConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineOptionalVariantConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jobject = JObject.Load(reader);
            // Key and DisplayName fall back to an empty string when absent.
            var key = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionalVariantConfig.Key), string.Empty);
            var displayName = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionalVariantConfig.DisplayName), string.Empty);
            // The members list is passed on just as ReadList returns it, and the constructor
            // accepts null.
            var members = JsonHelpers.ReadList<MachineConfigRef>(jobject, nameof(MachineOptionalVariantConfig.Members));
            var config = new MachineOptionalVariantConfig(key, displayName, members);
            return config;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var config = value as MachineOptionalVariantConfig;
            if (config == null) return;
            writer.WriteStartObject();
            // Key is always written, even when empty.
            JsonHelpers.WriteProperty(writer, nameof(config.Key), config.Key);
            // An empty DisplayName is left out and reads back as an empty string.
            if (!string.IsNullOrEmpty(config.DisplayName.Value))
                JsonHelpers.WriteProperty(writer, nameof(config.DisplayName), config.DisplayName);
            // An empty member list leaves the key out. Each reference is written through the
            // serializer that is passed in.
            if (config.Members != null && config.Members.Count > 0)
            {
                JsonHelpers.WriteArray(writer, nameof(config.Members), config.Members, serializer);
            }
            writer.WriteEndObject();
        }
    }
}
