/*
 * Converts MachineEnableConfig to and from JSON. Reading loads the whole object into a JObject and
 * passes its Output and Fault properties to the constructor. Writing emits a type marker and
 * Output, and emits Fault only when it is non-null, so a config with no fault comes back out of
 * JSON with the property absent.
 */
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
	public class MachineEnableConfigJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return (objectType == typeof(MachineEnableConfig));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jObject = JObject.Load(reader);
			MachineGpioConfig output = jObject.ReadProperty("Output", default(MachineGpioConfig));
			MachineGpioConfig fault = jObject.ReadProperty("Fault", default(MachineGpioConfig));
			return new MachineEnableConfig(output, fault);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Any value that is not a MachineEnableConfig writes nothing, not even an empty
			// object.
			if (!(value is MachineEnableConfig mConfig))
			{
				return;
			}

			writer.WriteStartObject();

			writer.WriteTypeProperty(mConfig);
			writer.WriteProperty("Output", mConfig.Output, serializer);
			if (mConfig.Fault != null)
			{
				writer.WriteProperty("Fault", mConfig.Fault, serializer);
			}

			writer.WriteEndObject();
		}
	}
}
