/*
 * Converts MachineEthercatAxisConfig to and from a JSON object with the properties SlaveIdProp,
 * SlaveTypeProp, Scale and DcConfig. On reading, a missing slave id or type becomes an empty
 * string and a missing DcConfig becomes null.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Configuration
{
	public class MachineEthercatAxisConfigJsonConverter : JsonConverter
	{
		#region Public Methods

		public override bool CanConvert(Type objectType)
		{
			return (objectType == typeof(MachineEthercatAxisConfig));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jObject = JObject.Load(reader);
			string slaveId = jObject.ReadProperty("SlaveIdProp", string.Empty);
			string slaveType = jObject.ReadProperty("SlaveTypeProp", string.Empty);
			// A missing Scale becomes DOUBLE_MAX_VAL, not the 0 that GetDefaultConfig uses.
			double scale = jObject.ReadProperty("Scale", MachineEthercatAxisConfig.DOUBLE_MAX_VAL);
			MachineEthercatDcConfig dcConfig = jObject.ReadProperty<MachineEthercatDcConfig>("DcConfig", null);

			return new MachineEthercatAxisConfig(slaveId, slaveType, scale, dcConfig);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (!(value is MachineEthercatAxisConfig mConfig))
			{
				return;
			}

			writer.WriteStartObject();

			writer.WriteProperty("SlaveIdProp", mConfig.SlaveIdProp);
			writer.WriteProperty("SlaveTypeProp", mConfig.SlaveTypeProp);
			writer.WriteProperty("Scale", mConfig.Scale);
			// Only DcConfig is written with the serializer passed in. No type marker is written,
			// and EthercatFileName and Parent are not saved.
			writer.WriteProperty("DcConfig", mConfig.DcConfig, serializer);

			writer.WriteEndObject();
		}

		#endregion Public Methods
	}
}
