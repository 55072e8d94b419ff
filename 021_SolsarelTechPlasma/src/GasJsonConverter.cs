using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Solsarel.Core;

namespace Solsarel.Tech.Plasma
{

    /// <summary>
    /// Json Converter from Json Format to internal Gas Object
    /// </summary>
    public class GasJsonConverter : JsonConverter
    {
        #region - Overrides -

        /// <summary>
        /// This converter will only handle Gas conversions
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            // Exact type comparison, so a subclass of Gas is not handled by this converter.
            return objectType == typeof(Gas);
        }
        #endregion

        #region - Json In -
        /// <summary>
        /// Convert Gas from a Json String into a Gas Object
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns>Gas Object or Null on an error</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the whole object first so properties can be read in any order and absent ones
            // fall back to defaults.
            JObject jsonDefinition = JObject.Load(reader);
            int id = jsonDefinition.ReadProperty("Id", 0);
            // A missing, zero or negative Id yields null rather than a Gas, so callers must expect
            // null for an unidentified entry.
            if (id <= 0) return null;
            int rev = jsonDefinition.ReadProperty("Revision", 0);
            string name = jsonDefinition.ReadProperty("Name", string.Empty);
            string abbreviation = jsonDefinition.ReadProperty("Abbreviation", string.Empty);
            return new Gas(id, rev, name, abbreviation);
        }
        #endregion

        #region - Json Out -
        /// <summary>
        /// Convert a Gas object into a Json String
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value">Gas Object</param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Anything that is not a Gas writes nothing at all, not even an empty object.
            if (!(value is Gas gas)) return;
            writer.WriteStartObject();
            writer.WriteProperty("Id", gas.Id, null);
            writer.WriteProperty("Revision", gas.Revision, null);
            // Name and Abbreviation are trimmed on write only; values read back keep whatever
            // whitespace the JSON held.
            writer.WriteProperty("Name", gas.Name?.Trim(), null);
            writer.WriteProperty("Abbreviation", gas.Abbreviation?.Trim(), null);
            writer.WriteEndObject();
        }
        #endregion
    }
}
