/*
 * Converts MachineOptionGroupChoiceConfig to and from a JSON object with Value and DisplayName
 * keys. An empty display name is left out of the file, and a missing one reads back as an empty
 * string.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Solsarel.Cnc.Configuration
{
    public class MachineOptionGroupChoiceConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineOptionGroupChoiceConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jobject = JObject.Load(reader);
            // Both keys fall back to an empty string when absent.
            var value = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionGroupChoiceConfig.Value), string.Empty);
            var displayName = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionGroupChoiceConfig.DisplayName), string.Empty);
            var config = new MachineOptionGroupChoiceConfig(value, displayName);
            return config;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var config = value as MachineOptionGroupChoiceConfig;
            if (config == null) return;
            writer.WriteStartObject();
            // Value is always written, even when empty, because it identifies the choice when
            // choice lists are merged.
            JsonHelpers.WriteProperty(writer, nameof(config.Value), config.Value);
            // A null or empty display name is skipped. On reading it comes back as an empty
            // string, so the round trip keeps the same meaning.
            if (!string.IsNullOrEmpty(config.DisplayName.Value))
                JsonHelpers.WriteProperty(writer, nameof(config.DisplayName), config.DisplayName);
            writer.WriteEndObject();
        }
    }
}
