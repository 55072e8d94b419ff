/*
 * Converts PlasmaQualityWrapper to and from a JSON object with Quality and DisplayValue
 * properties, trimming the display text on both read and write. Missing properties fall back to
 * quality 0 and an empty display value.
 */
namespace Solsarel.Tech.Plasma
{
	using System;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	public class PlasmaQualityWrapperJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(PlasmaQualityWrapper);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jo = JObject.Load(reader);
			var quality = 0;
			if (jo.TryGetValue(nameof(PlasmaQualityWrapper.Quality), out var qualityToken))
			{
				// A missing Quality property leaves the value at 0.
				quality = qualityToken.Value<int>();
			}

			var displayValue = string.Empty;
			if (jo.TryGetValue(nameof(PlasmaQualityWrapper.DisplayValue), out var displayValueToken))
			{
				displayValue = displayValueToken.Value<string>().Trim();
			}

			return new PlasmaQualityWrapper(quality, displayValue);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Any value that is not a PlasmaQualityWrapper writes nothing.
			if ((value is PlasmaQualityWrapper wrapper) == false)
			{
				return;
			}

			writer.WriteStartObject();
			writer.WritePropertyName(nameof(PlasmaQualityWrapper.Quality));
			// Both values are written through the serializer, so its settings and converters
			// apply. Trimming here as well as on read keeps a round trip stable.
			serializer.Serialize(writer, wrapper.Quality, typeof(int));
			writer.WritePropertyName(nameof(PlasmaQualityWrapper.DisplayValue));
			serializer.Serialize(writer, wrapper.DisplayValue.Trim(), typeof(string));
			writer.WriteEndObject();
		}
	}
}
