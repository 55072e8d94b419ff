/*
 * Converts MachineOptionGroupConfig to and from a JSON object. Name, DisplayName and Default are
 * always written. The Choices array is written only when there is at least one choice, and each
 * choice uses its own converter through the serializer that is passed in.
 */
using System;
using System.Linq;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Solsarel.Cnc.Configuration
{
    public class MachineOptionGroupConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineOptionGroupConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jobject = JObject.Load(reader);
            // Absent scalar keys become empty strings.
            var name = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionGroupConfig.Name), string.Empty);
            var displayName = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionGroupConfig.DisplayName), string.Empty);
            var defaultVariant = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineOptionGroupConfig.Default), string.Empty);
            // Whatever ReadList returns for a missing Choices key is passed straight on, and the
            // constructor accepts null.
            var choices = JsonHelpers.ReadList<MachineOptionGroupChoiceConfig>(jobject, nameof(MachineOptionGroupConfig.Choices));
            var config = new MachineOptionGroupConfig(name, displayName, defaultVariant, choices);
            return config;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var config = value as MachineOptionGroupConfig;
            if (config == null) return;
            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, nameof(config.Name), config.Name);
            // Unlike the choice converter, this one writes DisplayName even when it is empty.
            JsonHelpers.WriteProperty(writer, nameof(config.DisplayName), config.DisplayName);
            JsonHelpers.WriteProperty(writer, nameof(config.Default), config.Default);
            // An empty choice list leaves the key out. On reading it produces an empty list again.
            if (config.Choices != null && config.Choices.Any())
            {
                JsonHelpers.WriteArray(writer, nameof(config.Choices), config.Choices, serializer);
            }
            writer.WriteEndObject();
        }
    }
}
