/*
 * Turns objects into JSON text and back through the static JsonConvert methods. The one settings
 * object given at construction goes to every call, so the same converters, null handling and type
 * naming apply both ways.
 */
using System;
using Newtonsoft.Json;

namespace Solsarel.Core
{
    /// <summary>
    /// <see cref="IObjectSerializer"/> over Newtonsoft.Json with the given settings; the types'
    /// own JsonConverter attributes decide their layout.
    /// </summary>
    public class JsonObjectSerializer : IObjectSerializer
    {
        private readonly JsonSerializerSettings settings_;

        public JsonObjectSerializer()
            : this(new JsonSerializerSettings())
        {
        }

        public JsonObjectSerializer(JsonSerializerSettings settings)
        {
            // A null settings object is refused here rather than at the first serialize call.
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, settings_);
        }

        public string Serialize<T>(T value)
        {
            // Passing typeof(T) as the declared type lets Newtonsoft, under TypeNameHandling.Auto,
            // write a type name only when the runtime type differs from T.
            return JsonConvert.SerializeObject(value, typeof(T), settings_);
        }

        public T Deserialize<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text, settings_);
        }

        public object Deserialize(string text, Type type)
        {
            return JsonConvert.DeserializeObject(text, type, settings_);
        }
    }
}
