/*
 * Defines an immutable, normalized set of positive key codes and how it is stored as JSON. The
 * constructor drops codes of zero or below, removes duplicates and sorts what is left in ascending
 * order. Because of this, chords built from the same keys in any order compare equal, hash alike
 * and give the same stable key. The converter reads null, a bare array, or an object with a
 * KeyCodes list, and always writes the object form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Machine.Jogging;

/// <summary>
/// Immutable set of keyboard keys that must all be pressed before a binding fires.
/// A chord with one key is the classic single-key keyboard binding. A chord with
/// two or more keys is the protected path for potentially harmful commands.
/// </summary>
[JsonConverter(typeof(KeyChordJsonConverter))]
public class KeyChord : IEquatable<KeyChord>
{
    /// <summary>
    /// Shared instance with no keys, so IsEmpty is true and PrimaryKeyCode is 0.
    /// </summary>
    public static KeyChord Empty { get; } = new KeyChord(Array.Empty<int>());

    private readonly List<int> keyCodes_ = new();

    public IReadOnlyList<int> KeyCodes => keyCodes_.AsReadOnly();

    public bool IsEmpty => keyCodes_.Count == 0;

    /// <summary>
    /// True only with two or more distinct keys, since duplicates are removed at construction.
    /// </summary>
    public bool IsProtected => keyCodes_.Count > 1;

    /// <summary>
    /// The smallest code, because the list is sorted; 0 when the chord is empty.
    /// </summary>
    public int PrimaryKeyCode => keyCodes_.Count > 0 ? keyCodes_[0] : 0;

    public KeyChord(IEnumerable<int> keyCodes)
    {
        if (keyCodes == null)
        {
            return;
        }

        // Example: {17, 0, 65, 17} becomes [17, 65]. A null sequence leaves the chord empty.
        keyCodes_.AddRange(keyCodes.Where(k => k > 0).Distinct().OrderBy(k => k));
    }

    public static KeyChord FromKeyCode(int keyCode)
    {
        return keyCode > 0 ? new KeyChord(new[] { keyCode }) : Empty;
    }

    public bool Contains(int keyCode)
    {
        return keyCodes_.Contains(keyCode);
    }

    public string GetStableKey()
    {
        // Joins the sorted codes with '+', so [17, 65] gives "17+65"; KeyboardController parses
        // this form back in UpdateActiveCommandChords.
        return string.Join("+", keyCodes_);
    }

    public bool Equals(KeyChord other)
    {
        if (other == null)
        {
            return false;
        }

        return keyCodes_.SequenceEqual(other.keyCodes_);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as KeyChord);
    }

    public override int GetHashCode()
    {
        var hash = 17;

        foreach (var keyCode in keyCodes_)
        {
            // The hash depends on order, which matches the sequence comparison in Equals because
            // both work on the sorted list.
            hash = (hash * 31) + keyCode.GetHashCode();
        }

        return hash;
    }
}

public class KeyChordJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(KeyChord);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        if (reader.TokenType == JsonToken.Null)
        {
            return KeyChord.Empty;
        }

        if (reader.TokenType == JsonToken.StartArray)
        {
            // A bare array such as [17, 65] is accepted, and the constructor normalizes it.
            return new KeyChord(JArray.Load(reader).Select(t => t.Value<int>()));
        }

        var jObject = JObject.Load(reader);
        // If ReadList gives null for the KeyCodes property, the result is an empty chord.
        var keyCodes = jObject.ReadList<int>("KeyCodes") ?? new List<int>();
        return new KeyChord(keyCodes);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        // A value that is not a KeyChord is written as an empty chord.
        var chord = value as KeyChord ?? KeyChord.Empty;

        writer.WriteStartObject();
        writer.WriteArray("KeyCodes", chord.KeyCodes, serializer);
        writer.WriteEndObject();
    }
}
