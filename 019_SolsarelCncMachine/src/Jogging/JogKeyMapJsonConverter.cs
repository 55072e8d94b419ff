/*
 * Converts KeyMap objects to and from JSON with Newtonsoft.Json. ReadJson loads the whole object
 * and reads each part. For each feed modifier, ReadChord accepts either a chord property or an
 * older single key-code property. When the high modifier came from the older form, it is widened
 * to include the medium chord's keys. WriteJson emits only the chord properties, so a map that is
 * written and read again takes the chord path and is not widened a second time.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Machine.Jogging
{
    public class JogKeyMapJsonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
            => objectType == typeof(KeyMap);

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = Newtonsoft.Json.Linq.JObject.Load(reader);
            var mapName = jo.ReadProperty<string>(nameof(KeyMap.MapName), string.Empty);
            var keys = jo.ReadList<JogKeyEntry>(nameof(KeyMap.Keys));
            var commandKeys = jo.ReadList<CommandKeyEntry>(nameof(KeyMap.CommandKeys));
            var mediumSpeedModifier = ReadChord(
                jo,
                serializer,
                nameof(KeyMap.MediumSpeedModifierChord),
                nameof(KeyMap.MediumSpeedModifierKeyCode));
            var highSpeedModifier = ReadChord(
                jo,
                serializer,
                nameof(KeyMap.HighSpeedModifierChord),
                nameof(KeyMap.HighSpeedModifierKeyCode));

            // Widening happens only when the high chord property is absent from the JSON. For
            // example, medium legacy key code 16 and high legacy key code 17 give medium {16} and
            // high {16, 17}. If the high chord already holds every medium key, it is kept as it
            // is.
            if (jo[nameof(KeyMap.HighSpeedModifierChord)] == null
                && highSpeedModifier != null
                && !highSpeedModifier.IsEmpty
                && mediumSpeedModifier != null
                && !mediumSpeedModifier.IsEmpty
                && !mediumSpeedModifier.KeyCodes.All(highSpeedModifier.Contains))
            {
                highSpeedModifier = new KeyChord(mediumSpeedModifier.KeyCodes.Concat(highSpeedModifier.KeyCodes));
            }

            // A missing CommandKeys array becomes an empty list, so KeyMap never receives null for
            // it; Keys is passed on as read.
            if (commandKeys == null)
            {
                commandKeys = new List<CommandKeyEntry>();
            }
            return new KeyMap(mapName, mediumSpeedModifier, highSpeedModifier, keys, commandKeys);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
                throw new System.ArgumentNullException(nameof(writer));

            // A value that is not a KeyMap writes nothing, not even an empty object.
            if (!(value is KeyMap model))
                return;

            writer.WriteStartObject();
            writer.WriteTypeProperty(model);
            writer.WriteProperty(nameof(KeyMap.MapName), model.MapName);
            writer.WriteProperty(nameof(KeyMap.MediumSpeedModifierChord), model.MediumSpeedModifierChord, serializer);
            writer.WriteProperty(nameof(KeyMap.HighSpeedModifierChord), model.HighSpeedModifierChord, serializer);
            if (model.Keys != null)
            {
                writer.WriteArray(nameof(KeyMap.Keys), model.Keys, serializer);
            }
            if (model.CommandKeys != null)
            {
                writer.WriteArray(nameof(KeyMap.CommandKeys), model.CommandKeys, serializer);
            }
            writer.WriteEndObject();
        }

        private static KeyChord ReadChord(
            JObject jo,
            JsonSerializer serializer,
            string chordPropertyName,
            string legacyKeyCodePropertyName)
        {
            var chordToken = jo[chordPropertyName];
            // A present, non-null chord token wins over the legacy key code, and a token that
            // deserializes to null becomes KeyChord.Empty. Otherwise the legacy integer is read,
            // with 0 as its default.
            if (chordToken != null && chordToken.Type != JTokenType.Null)
            {
                return chordToken.ToObject<KeyChord>(serializer) ?? KeyChord.Empty;
            }

            return KeyChord.FromKeyCode(jo.ReadProperty<int>(legacyKeyCodePropertyName, 0));
        }
    }
}
