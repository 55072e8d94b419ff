/*
 * Reads and writes PlasmaProcess as a flat JSON object with one property per field, named after
 * the properties. Reading rejects objects without a positive id.
 */
namespace Solsarel.Tech.Plasma
{
	using System;
	using Solsarel.Core;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	public class PlasmaProcessJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(PlasmaProcess);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var itemJo = JObject.Load(reader);

			var id = itemJo.ReadProperty(nameof(PlasmaProcess.Id), 0);
			// A missing id reads as 0. So both that and a stored -1 from the parameterless
			// constructor give null instead of a process.
			if (id <= 0)
			{
				return null;
			}

			var revision = itemJo.ReadProperty(nameof(PlasmaProcess.Revision), 0);
			// Any other missing field falls back to revision 0, an empty name or index 0.
			var name = itemJo.ReadProperty(nameof(PlasmaProcess.Name), string.Empty);
			var processIndex = itemJo.ReadProperty(nameof(PlasmaProcess.ProcessIndex), 0);

			return new PlasmaProcess(id, revision, name, processIndex);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Any value that is not a PlasmaProcess writes nothing at all, not even an empty
			// object.
			if ((value is PlasmaProcess process) == false)
			{
				return;
			}

			writer.WriteStartObject();

			writer.WriteProperty(nameof(PlasmaProcess.Id), process.Id);
			writer.WriteProperty(nameof(PlasmaProcess.Revision), process.Revision);
			// The name is trimmed on write. A null name stays null.
			writer.WriteProperty(nameof(PlasmaProcess.Name), process.Name?.Trim());
			writer.WriteProperty(nameof(PlasmaProcess.ProcessIndex), process.ProcessIndex);

			writer.WriteEndObject();
		}
	}
}
