/*
 * Converts a MachineAxisInertiaTableConfig to and from JSON. Reading loads the whole object and
 * rebuilds the config from its InertiaEntries list. Writing emits an object that holds a type
 * property and, when the list is non-null, that list as an array.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration {
	public class MachineAxisInertiaTableConfigJsonConverter : JsonConverter {
		public override bool CanConvert(Type objectType) {
			return objectType == typeof(MachineAxisInertiaTableConfig);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			var j = JObject.Load(reader);
			var entries = JsonHelpers.ReadList<MachineAxisInertiaConfig>(j, nameof(MachineAxisInertiaTableConfig.InertiaEntries));
			return new MachineAxisInertiaTableConfig(entries);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			var v = value as MachineAxisInertiaTableConfig;
			// A value that is not this config type, including null, writes nothing at all, not
			// even an empty object.
			if(v == null) {
				return;
			}

			writer.WriteStartObject();
			JsonHelpers.WriteTypeProperty<MachineAxisInertiaTableConfig>(writer, v);

			// write the list with an array tag
			if(v.InertiaEntries != null) {
				JsonHelpers.WriteArray(writer, nameof(MachineAxisInertiaTableConfig.InertiaEntries), v.InertiaEntries, serializer);
			}

			writer.WriteEndObject();
		}
	}
}
