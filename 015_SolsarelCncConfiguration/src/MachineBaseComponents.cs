/*
 * Holds a list of MachineConfigRef members as a base-component config that can be laid over
 * another one and serialized to JSON. The constructor copies the given refs into a private list
 * that is exposed read-only. OverlayOnBase hands this list and the base config's list to
 * OverlayHelpers and wraps the result in a fresh config. The converter below reads and writes that
 * same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration {
	/// <summary>
	/// All possible helper pins that are exposed by HM2 directly and don't have a unique module.
	/// This is mostly IO, but also includes limit features for jogging, and encoder reset
	/// </summary>
	[JsonConverter(typeof(MachineBaseComponentsConfigJsonConverter))]
	public class MachineBaseComponentsConfig : IMachineComponentConfig, IOverlayableConfig {
		public string ComponentConfigTitle => "Base Components";

		/// <summary>
		/// int.MinValue is the smallest value an int can hold, so no other component can report a
		/// lower priority.
		/// </summary>
		public int ComponentOutputPriority => int.MinValue;

		public IReadOnlyCollection<MachineConfigRef> Members => this.members_.AsReadOnly();
		private readonly List<MachineConfigRef> members_ = new List<MachineConfigRef>();

		/// <summary>
		/// A null sequence leaves the list empty, and duplicate refs are kept as given.
		/// </summary>
		public MachineBaseComponentsConfig(IEnumerable<MachineConfigRef> members = null) {
			if(members != null) {
				foreach(var m in members) {
					this.members_.Add(m);
				}
			}
		}

		public static MachineBaseComponentsConfig GetDefaultConfig() {
			return new MachineBaseComponentsConfig();
		}

		public object OverlayOnBase(object baseConfig) {
			if(baseConfig == null) {
				return this;
			}

			// Only a null base returns this instance unchanged; a base of any other type makes
			// this cast throw InvalidCastException.
			var baseComps = (MachineBaseComponentsConfig)baseConfig;
			return new MachineBaseComponentsConfig(OverlayHelpers.OverlayOnBase<MachineConfigRef>(this.Members, baseComps.Members, "Key.Value"));
		}
	}

	public class MachineBaseComponentsConfigJsonConverter : JsonConverter {
		public override bool CanConvert(Type objectType) {
			return objectType == typeof(MachineBaseComponentsConfig);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			var j = JObject.Load(reader);
			var members = JsonHelpers.ReadList<MachineConfigRef>(j, nameof(MachineBaseComponentsConfig.Members));
			return new MachineBaseComponentsConfig(members);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			var v = value as MachineBaseComponentsConfig;
			if(v == null) {
				return;
			}

			writer.WriteStartObject();
			JsonHelpers.WriteTypeProperty<MachineBaseComponentsConfig>(writer, v);

			// write the list with an array tag
			if(v.Members != null && v.Members.Any()) {
				JsonHelpers.WriteArray(writer, nameof(MachineBaseComponentsConfig.Members), v.Members, serializer);
			}

			writer.WriteEndObject();
		}
	}
}
