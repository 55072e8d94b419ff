/*
 * Converts MachineOptionalComponentConfig to and from a JSON object. A type property comes first,
 * and then the key. Optional strings and lists are left out when they are empty. Reading gives
 * string.Empty for a missing key or display name but null for a missing default variant.
 */
using System;
using System.Linq;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Solsarel.Cnc.Configuration
{
    public class MachineOptionalComponentConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineOptionalComponentConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jobject = JObject.Load(reader);
            // Key and DisplayName fall back to an empty string when absent.
            var key = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionalComponentConfig.Key), string.Empty);
            var displayName = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionalComponentConfig.DisplayName), string.Empty);
            // Members and Variants are passed on just as ReadList returns them, and the
            // constructor accepts null for either.
            var members = JsonHelpers.ReadList<MachineConfigRef>(jobject, nameof(MachineOptionalComponentConfig.Members));
            // Both variant names fall back to null, matching GetDefaultConfig. An empty string
            // written by hand in a file still reads back as an empty string.
            var defaultVariant = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionalComponentConfig.DefaultVariant), null);
            var legacyDefaultVariant = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionalComponentConfig.LegacyDefaultVariant), null);
            var variants = JsonHelpers.ReadList<MachineOptionalVariantConfig>(jobject, nameof(MachineOptionalComponentConfig.Variants));
            var config = new MachineOptionalComponentConfig(key, displayName, members, defaultVariant, variants, legacyDefaultVariant);
            return config;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var config = value as MachineOptionalComponentConfig;
            if (config == null) return;
            writer.WriteStartObject();
            // The type property is written first, as in the motion converter, so the object can be
            // told apart in a component list.
            JsonHelpers.WriteTypeProperty<MachineOptionalComponentConfig>(writer, config);
            // Key is always written because it forms the overlay identity.
            JsonHelpers.WriteProperty(writer, nameof(config.Key), config.Key);
            // DisplayName is left out when null or empty and reads back as an empty string.
            if (!string.IsNullOrEmpty(config.DisplayName.Value))
                JsonHelpers.WriteProperty(writer, nameof(config.DisplayName), config.DisplayName);
            if (config.Members != null && config.Members.Any())
            {
                JsonHelpers.WriteArray(writer, nameof(config.Members), config.Members, serializer);
            }
            // DefaultVariant is left out when null or empty, so an empty default variant is read
            // back as null on the next load.
            if (!string.IsNullOrEmpty(config.DefaultVariant.Value))
                JsonHelpers.WriteProperty(writer, nameof(config.DefaultVariant), config.DefaultVariant);
            if (!string.IsNullOrEmpty(config.LegacyDefaultVariant.Value))
                JsonHelpers.WriteProperty(writer, nameof(config.LegacyDefaultVariant), config.LegacyDefaultVariant);
            // Variants are written only when at least one exists. Each variant is converted by its
            // own converter through the serializer that is passed in.
            if (config.Variants != null && config.Variants.Count > 0)
            {
                JsonHelpers.WriteArray(writer, nameof(config.Variants), config.Variants, serializer);
            }
            writer.WriteEndObject();
        }
    }
}
