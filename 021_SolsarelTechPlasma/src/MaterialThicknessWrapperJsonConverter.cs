/*
 * Stores a thickness selection as an object with Thickness and FriendlyName. On reading, missing
 * properties become 0 and the empty string; on writing, the name is trimmed.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Reads and writes a selected thickness as its value and display name.
    /// </summary>
    public class MaterialThicknessWrapperJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(MaterialThicknessWrapper);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            return new MaterialThicknessWrapper(obj.ReadProperty("Thickness", 0.0), obj.ReadProperty("FriendlyName", string.Empty));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Any other value writes nothing.
            if (!(value is MaterialThicknessWrapper wrapper)) return;

            writer.WriteStartObject();
            writer.WriteProperty("Thickness", wrapper.Thickness);
            writer.WriteProperty("FriendlyName", wrapper.FriendlyName?.Trim());
            writer.WriteEndObject();
        }
    }
}
