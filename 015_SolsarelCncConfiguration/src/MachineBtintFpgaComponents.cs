/*
 * Configures the FPGA variant of the torch height controller as the HAL module btint_thc_fpga,
 * with the fixed instance btint_axi0. Only a minimum voltage is configurable. The constructor
 * registers a read and a write function on the servo thread and records MachineHm2Config as a
 * dependency. AppendHalEntry joins the instance's arc voltage, torch enable and divisor pins to
 * nets and sets its minimum-voltage pin. The JSON converter stores and restores that single value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration {
	/// <summary>
	/// The FPGA version of the BTINT module configuration
	/// </summary>
	[JsonConverter(typeof(MachineBtintFpgaConfigJsonConverter))]
	public class MachineBtintFpgaConfig : IHalInstancedModule, IMachineComponentConfig, IHalEntry {
		public const string HAL_MODULE = "btint_thc_fpga";
		public string ComponentConfigTitle => "Torch Interface FPGA LLC";

		public int ComponentOutputPriority => 600;

		public string ModuleName { get { return HAL_MODULE; } }

		public string InstancePrefix => InstanceName;

		public string InstanceName { get { return "btint_axi0"; } }

		public IEnumerable<MachineHalFunctConfig> Functions { get { return this.funcs_; } }
		private readonly List<MachineHalFunctConfig> funcs_ = new List<MachineHalFunctConfig>();

		public IEnumerable<Type> Depends { get { return this.depends_; } }
		private readonly List<Type> depends_ = new List<Type>();

		public TitledProperty<double> ThcMinVoltage { get; }

		/// <summary>
		/// This is 10^6, that is 1,000,000, held in a mutable static that all instances share.
		/// </summary>
		public static double BTINT_SCALED_VAR = Math.Pow(10, 6);

		public MachineBtintFpgaConfig(double thcMinVolt)
        {
			this.ThcMinVoltage = new TitledProperty<double>($"THC Min Voltage", thcMinVolt);


			// Add the module update to the servo thread function
			this.funcs_.Add(new MachineHalFunctConfig("read", "servo-thread", 1000));

			// Add the module update to the servo thread function
			this.funcs_.Add(new MachineHalFunctConfig("write", "servo-thread", 10));

			// we need hm2_7i96s board
			this.depends_.Add(typeof(MachineHm2Config));
		}

		public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts) {
			sb.AppendUnixLine($"newinst {ModuleName} {InstanceName}");
		}

		/// <summary>
		/// Unlike MachineBtintConfig, this method wires no motion pins or Z axis nets. torch-enable
		/// is created holding only the instance's torch-en pin, while raw-arcv and thc-div are
		/// joined by name without being declared here.
		/// </summary>
		public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComps, IEnumerable<ConfigKvp> opts) {
			sb.AppendIniComment($"Torch Interface LL");

			/// NOTE in the existing scheme the HM2 i/o component user pin names do not get module prefixes
			sb.AppendHalNetConnection("raw-arcv", $"{InstanceName}.arcv");
			sb.AppendHalNewNetConnection("torch-enable", $"{InstanceName}.torch-en", null);

			// connect the x,y jog interface to the calculation pin
			sb.AppendHalNewNetConnection("thc-m", $"{InstanceName}.m", null);
			sb.AppendHalNewNetConnection("thc-b", $"{InstanceName}.b", null);
			sb.AppendHalNetConnection("thc-div", $"{InstanceName}.plasma-divisor");
			// Invariant F1 formatting gives one decimal with a dot in any culture, for example
			// 25.0 for the default.
			sb.AppendStaticHalPinSetting($"{InstanceName}.plasma-minvolt", FormattableString.Invariant($"{ThcMinVoltage.Value:F1}"));
		}

		/// <summary>
		/// When reading ThcMinVoltage, the converter passes 0 as its third argument rather than
		/// this 25.0.
		/// </summary>
		public static MachineBtintFpgaConfig GetDefaultConfig() {
			return new MachineBtintFpgaConfig(25.0);
		}

		public string GetInstanceName(object arg) {
			return this.InstanceName;
		}
	}

	public class MachineBtintFpgaConfigJsonConverter : JsonConverter {
		public override bool CanConvert(Type objectType) {
			return objectType == typeof(MachineBtintFpgaConfig);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			var j = JObject.Load(reader);
			var thcMinVolt = JsonHelpers.ReadProperty<double>(j, nameof(MachineBtintFpgaConfig.ThcMinVoltage), 0);


			var val = new MachineBtintFpgaConfig(thcMinVolt);

			return val;
		}

		/// <summary>
		/// Writes only the type property and ThcMinVoltage; input of any other type, including
		/// null, produces no output.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			var v = value as MachineBtintFpgaConfig;
			if(v == null) {
				return;
			}

			writer.WriteStartObject();
			JsonHelpers.WriteTypeProperty<MachineBtintFpgaConfig>(writer, v);
			JsonHelpers.WriteProperty<double>(writer, nameof(MachineBtintFpgaConfig.ThcMinVoltage), v.ThcMinVoltage, null);

			writer.WriteEndObject();
		}
	}
}
