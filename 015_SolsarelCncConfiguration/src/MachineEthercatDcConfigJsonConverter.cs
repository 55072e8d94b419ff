/*
 * Converts MachineEthercatDcConfig to and from JSON. On reading, absent properties get the same
 * values GetDefaultConfig uses: 0, "*1" and "0". On writing, AssignActivateWord is always emitted,
 * but each sync string is emitted only when it is non-empty.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Configuration
{
	public class MachineEthercatDcConfigJsonConverter : JsonConverter
	{
		#region Public Methods

		public override bool CanConvert(Type objectType)
		{
			return (objectType == typeof(MachineEthercatDcConfig));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jObject = JObject.Load(reader);
			int assignActivateWord = jObject.ReadProperty("AssignActivateWord", 0);
			string sync0Cycles = jObject.ReadProperty("Sync0Cycles", "*1");
			string sync0Shift = jObject.ReadProperty("Sync0Shift", "0");

			return new MachineEthercatDcConfig(assignActivateWord, sync0Cycles, sync0Shift);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (!(value is MachineEthercatDcConfig mConfig))
			{
				return;
			}

			writer.WriteStartObject();

			writer.WriteProperty("AssignActivateWord", mConfig.AssignActivateWord);

			// Because the constructor trims, a whitespace-only string is stored as empty and
			// omitted here. Reading the JSON back then restores the default; for example, a
			// Sync0Shift of "" returns as "0".
			if (!string.IsNullOrEmpty(mConfig.Sync0Cycles.Value))
			{
				writer.WriteProperty("Sync0Cycles", mConfig.Sync0Cycles);
			}

			if (!string.IsNullOrEmpty(mConfig.Sync0Shift.Value))
			{
				writer.WriteProperty("Sync0Shift", mConfig.Sync0Shift);
			}

			writer.WriteEndObject();
		}

		#endregion Public Methods
	}
}
