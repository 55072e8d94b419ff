/*
 * Converts MachineEthercatConfig to and from JSON. The Masters list is read and handed to the
 * constructor, which sorts it by index. On writing, a type marker comes first and the masters
 * follow as a Masters array.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
	public class MachineEthercatConfigJsonConverter : JsonConverter
	{
		#region Public Methods

		public override bool CanConvert(Type objectType)
		{
			return (objectType == typeof(MachineEthercatConfig));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jObject = JObject.Load(reader);
			// If ReadList yields null, the constructor starts with an empty master list.
			List<MachineEthercatMasterConfig> masters = jObject.ReadList<MachineEthercatMasterConfig>("Masters");
			return new MachineEthercatConfig(masters);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (!(value is MachineEthercatConfig mConfig))
			{
				return;
			}

			writer.WriteStartObject();

			writer.WriteTypeProperty(mConfig);
			if (mConfig.Masters != null)
			{
				writer.WriteArray("Masters", mConfig.Masters, serializer);
			}

			writer.WriteEndObject();
		}

		#endregion Public Methods
	}
}
