/*
 * Holds a key map and three jog feed fractions, and converts them to and from JSON.
 * KeyboardController multiplies the fraction for the current speed level by an axis's maximum jog
 * velocity. The reader falls back to 0 for a missing fraction and null for a missing key map, so a
 * partial document gives zero feed, not the defaults.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Machine.Jogging;

[JsonConverter(typeof(KeyJogConfigJsonConverter))]
public class KeyJogConfig
{
    public KeyMap KeyMap { get; }

    public double LowJogFeedPercentage { get; }

    public double MediumJogFeedPercentage { get; }

    public double HighJogFeedPercentage { get; }

    public KeyJogConfig(KeyMap keyMap, double lowFeedPercentage, double mediumFeedPercentage,
        double highFeedPercentage)
    {
        KeyMap = keyMap;
        LowJogFeedPercentage = lowFeedPercentage;
        MediumJogFeedPercentage = mediumFeedPercentage;
        HighJogFeedPercentage = highFeedPercentage;
    }

    /// <summary>
    /// Example: with a maximum jog velocity of 2000, low speed jogs at 100, medium at 1000 and high
    /// at 2000.
    /// </summary>
    public static KeyJogConfig GetDefault()
    {
        return new KeyJogConfig(KeyMap.GetDefault(), 0.05, 0.5, 1.0d);
    }
}

public class KeyJogConfigJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(KeyJogConfig);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var jObject = JObject.Load(reader);
        // A missing KeyMap stays null, and KeyboardController then ignores all key input until a
        // config with a map is set.
        var keymap = jObject.ReadProperty("KeyMap", (KeyMap)null);
        var lowpercent = jObject.ReadProperty("LowJogFeedPercentage", 0.0d);
        var mediumpercent = jObject.ReadProperty("MediumJogFeedPercentage", 0.0d);
        var highpercent = jObject.ReadProperty("HighJogFeedPercentage", 0.0d);
        return new KeyJogConfig(keymap, lowpercent, mediumpercent, highpercent);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        // For any other value type nothing is written.
        if (value is not KeyJogConfig keyMap)
        {
            return;
        }

        writer.WriteStartObject();
        writer.WriteTypeProperty(keyMap);
        writer.WriteProperty("KeyMap", keyMap.KeyMap, serializer);
        writer.WriteProperty("LowJogFeedPercentage", keyMap.LowJogFeedPercentage);
        writer.WriteProperty("MediumJogFeedPercentage", keyMap.MediumJogFeedPercentage);
        writer.WriteProperty("HighJogFeedPercentage", keyMap.HighJogFeedPercentage);
        writer.WriteEndObject();
    }
}
