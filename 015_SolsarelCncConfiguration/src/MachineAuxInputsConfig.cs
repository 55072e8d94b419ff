/*
 * Holds the ordered list of auxiliary digital inputs and emits their HAL sections by delegating to
 * each input's own AppendHalEntry. Entries are written in list order with a blank line between
 * them. Overlaying merges the lists, matching entries by their user input number. The JSON
 * converter reads and writes the `Inputs` array.
 */
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Configuration for the auxiliary digital input blocks
	/// </summary>
	[JsonConverter(typeof(MachineAuxInputsConfigJsonConverter))]
	public class MachineAuxInputsConfig : IMachineComponentConfig, IHalEntry, IOverlayableConfig
	{
		/// <summary>
		/// Task owned: To be the title for the GUI editor view for the config.
		/// </summary>
		public string ComponentConfigTitle => "Auxiliary Inputs";

		public int ComponentOutputPriority => 100;

		/// <summary>
		/// Task owned: Contains the list of auxiliary inputs
		/// </summary>
		public IReadOnlyCollection<MachineAuxInputConfig> Inputs => inputs_.AsReadOnly();
		private readonly List<MachineAuxInputConfig> inputs_ = new List<MachineAuxInputConfig>();

		/// <summary>
		/// Null input yields an empty list; the items are copied into a private list.
		/// </summary>
		public MachineAuxInputsConfig(IEnumerable<MachineAuxInputConfig> inputs = null)
		{
			if (inputs != null)
				foreach (var input in inputs)
					inputs_.Add(input);
		}

		public void AppendHalEntry(
			StringBuilder sb,
			MachineConfigCommonComponents commonComponents,
			IEnumerable<ConfigKvp> opts)
		{
			for (int i = 0; i < inputs_.Count; i++)
			{
				var input = inputs_[i];
				input.AppendHalEntry(sb, commonComponents, opts);
				// The separator is placed only between entries, so there is no trailing blank line
				// after the last input and no output at all when the list is empty.
				if (i < inputs_.Count - 1)
					sb.AppendUnixNewLine();
			}
		}

		public static MachineAuxInputsConfig GetDefaultConfig()
		{
			return new MachineAuxInputsConfig(null);
		}

		/// <inheritdoc />
		public object OverlayOnBase(object baseConfig)
		{
			if (baseConfig == null)
				return this;

			var baseCfg = (MachineAuxInputsConfig)baseConfig;
			// Overlay and base entries are matched through the property path
			// `UserInputNumber.Value`, so two inputs count as the same entry when their user input
			// numbers are equal.
			return
				new MachineAuxInputsConfig(
					OverlayHelpers.OverlayOnBase(
						Inputs,
						baseCfg.Inputs,
						"UserInputNumber.Value"));
		}
	}

	/// <summary>
	/// Converter for reading/writing <see cref="MachineAuxInputsConfig"/> documents
	/// </summary>
	public class MachineAuxInputsConfigJsonConverter : JsonConverter
	{
		public override bool CanConvert(System.Type objectType) =>
			objectType == typeof(MachineAuxInputsConfig);

		public override object ReadJson(
			JsonReader reader,
			System.Type objectType,
			object existingValue,
			JsonSerializer serializer)
		{
			var obj = JObject.Load(reader);
			// Inputs are read from the `Inputs` array and passed to the constructor, which treats
			// a null list as empty.
			var inputs = JsonHelpers.ReadList<MachineAuxInputConfig>(obj, "Inputs");
			return new MachineAuxInputsConfig(inputs);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var cfg = value as MachineAuxInputsConfig;
			if (cfg == null)
				return;

			writer.WriteStartObject();
			JsonHelpers.WriteTypeProperty<MachineAuxInputsConfig>(writer, cfg);
			if (cfg.Inputs != null)
				JsonHelpers.WriteArray(writer, "Inputs", cfg.Inputs, serializer);
			writer.WriteEndObject();
		}
	}
}
