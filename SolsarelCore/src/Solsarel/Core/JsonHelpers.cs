using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Core
{
    /// <summary>
    /// Helpers for the hand-written JsonConverters: properties read from a JObject fall back to
    /// a default when missing, null or of another type; a type marker names the concrete type of
    /// a polymorphic entry.
    /// </summary>
    public static class JsonHelpers
    {
        /// <summary>Name of the property that holds the type marker.</summary>
        public const string TypePropertyName = "Type";

        /// <summary>
        /// The property converted to T, or <paramref name="defaultValue"/> when the property is
        /// missing, null, or cannot be converted to T.
        /// </summary>
        public static T ReadProperty<T>(this JObject obj, string name, T defaultValue = default, JsonSerializer serializer = null)
        {
            if (obj == null || !obj.TryGetValue(name, out JToken token) || token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return defaultValue;
            }

            try
            {
                var value = serializer != null ? token.ToObject<T>(serializer) : token.ToObject<T>();
                return value == null ? defaultValue : value;
            }
            catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>Writes "name": value, the value through the serializer when one is given.</summary>
        public static void WriteProperty<T>(this JsonWriter writer, string name, T value, JsonSerializer serializer = null)
        {
            writer.WritePropertyName(name);
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            (serializer ?? JsonSerializer.CreateDefault()).Serialize(writer, value, typeof(T) == typeof(object) ? value.GetType() : typeof(T));
        }

        /// <summary>Writes "name": the titled property's value (its title is not written).</summary>
        public static void WriteProperty<T>(this JsonWriter writer, string name, Solsarel.Core.Gui.TitledProperty<T> value, JsonSerializer serializer = null)
        {
            WriteProperty<T>(writer, name, value != null ? value.Value : default, serializer);
        }

        /// <summary>
        /// The array property as a list of T; a missing or non-array property gives an empty
        /// list, and entries that read as null are left out.
        /// </summary>
        public static List<T> ReadList<T>(this JObject obj, string name, JsonSerializer serializer = null)
        {
            var list = new List<T>();
            if (obj == null || !obj.TryGetValue(name, out JToken token) || !(token is JArray array))
            {
                return list;
            }

            foreach (var item in array)
            {
                var value = serializer != null ? item.ToObject<T>(serializer) : item.ToObject<T>();
                if (value != null)
                {
                    list.Add(value);
                }
            }

            return list;
        }

        /// <summary>Writes "name": [ items... ]; null items give an empty array.</summary>
        public static void WriteArray<T>(this JsonWriter writer, string name, IEnumerable<T> items, JsonSerializer serializer = null)
        {
            var s = serializer ?? JsonSerializer.CreateDefault();
            writer.WritePropertyName(name);
            writer.WriteStartArray();
            foreach (var item in items ?? Enumerable.Empty<T>())
            {
                if (item == null)
                {
                    writer.WriteNull();
                }
                else
                {
                    s.Serialize(writer, item, item.GetType());
                }
            }

            writer.WriteEndArray();
        }

        /// <summary>Writes the type marker: the full name of the value's concrete type.</summary>
        public static void WriteTypeProperty<T>(this JsonWriter writer, T value)
        {
            writer.WritePropertyName(TypePropertyName);
            writer.WriteValue((value == null ? typeof(T) : value.GetType()).FullName);
        }

        /// <summary>The full type name of the type marker, or null when there is none.</summary>
        public static string ReadTypeProperty(this JObject obj)
        {
            return ReadProperty<string>(obj, TypePropertyName, null);
        }
    }
}
