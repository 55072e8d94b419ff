/*
 * Binds a command id to a key chord and serialises the pair with a custom JSON converter.
 * CommandName and CommandKeyCode are alias views over CommandId and Chord. Reading accepts either
 * the alias fields or the primary ones, while writing emits only the type property, CommandId and
 * Chord.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Machine.Jogging
{
    [JsonConverter(typeof(CommandKeyEntryJsonConverter))]
    public class CommandKeyEntry
    {
        public string CommandId { get; set; }

        /// <summary>
        /// Reads and writes CommandId directly; it keeps no separate storage.
        /// </summary>
        public string CommandName
        {
            get => CommandId;
            set => CommandId = value;
        }

        /// <summary>
        /// Returns the chord's primary code, or 0 when Chord is null. Setting it replaces the whole
        /// chord with one built from that single code.
        /// </summary>
        public int CommandKeyCode
        {
            get => Chord?.PrimaryKeyCode ?? 0;
            set => Chord = KeyChord.FromKeyCode(value);
        }

        public KeyChord Chord { get; set; } = KeyChord.Empty;
    }

    public class CommandKeyEntryJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(CommandKeyEntry);
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            // Prefers CommandId and falls back to CommandName when CommandId is missing or blank.
            var commandId = JsonHelpers.ReadProperty(jObject, nameof(CommandKeyEntry.CommandId), string.Empty);
            if (string.IsNullOrWhiteSpace(commandId))
            {
                commandId = JsonHelpers.ReadProperty(jObject, nameof(CommandKeyEntry.CommandName), string.Empty);
            }

            var chord = JsonHelpers.ReadProperty<KeyChord>(jObject, nameof(CommandKeyEntry.Chord), null);
            // A null or empty chord falls back to CommandKeyCode, using 0 when that is missing
            // too.
            if (chord == null || chord.IsEmpty)
            {
                var keyCode = JsonHelpers.ReadProperty(
                    jObject,
                    nameof(CommandKeyEntry.CommandKeyCode),
                    0);
                chord = KeyChord.FromKeyCode(keyCode);
            }

            return new CommandKeyEntry()
            {
                CommandId = commandId,
                Chord = chord,
            };
        }

        public override void WriteJson(
            JsonWriter writer,
            object value,
            JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Values that are not CommandKeyEntry produce no output at all.
            var entry = value as CommandKeyEntry;
            if (entry == null)
            {
                return;
            }

            writer.WriteStartObject();
            JsonHelpers.WriteTypeProperty(writer, entry);
            JsonHelpers.WriteProperty(writer, nameof(CommandKeyEntry.CommandId), entry.CommandId);
            // A null Chord is written as KeyChord.Empty, so it reads back through the fallback to
            // CommandKeyCode.
            JsonHelpers.WriteProperty(writer, nameof(CommandKeyEntry.Chord), entry.Chord ?? KeyChord.Empty, serializer);
            writer.WriteEndObject();
        }
    }
}
