/*
 * Holds the settings for an axis drive on an EtherCAT bus: its slave id, slave type, encoder scale
 * and optional DcConfig. It writes the HAL lines that set the scale and connect the enable, fault,
 * index, position-command and position-feedback nets to pins under a caller-given prefix. For the
 * SGD7S slave type it also registers tuning and status GUI pins. OverlayOnBase merges this
 * instance over a base, with GetDefaultConfig supplying the reference values.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using System;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
	[JsonConverter(typeof(MachineEthercatAxisConfigJsonConverter))]
	public class MachineEthercatAxisConfig : IOverlayableConfig, IEthercatDcSlaveConfig
	{
		#region Public Fields

		/// <summary>
		/// DOUBLE_MAX_VAL is also the Scale that MachineEthercatAxisConfigJsonConverter uses when
		/// the JSON has no Scale property.
		/// </summary>
		public const double DOUBLE_MAX_VAL = 1e+13;
		public const double DOUBLE_MIN_VAL = -1e+13;

		#endregion Public Fields

		#region Public Properties

		public TitledProperty<string> SlaveIdProp { get; }
		public TitledProperty<string> SlaveTypeProp { get; }

		public string SlaveId => SlaveIdProp.Value;
		public string EthercatSlaveType => SlaveTypeProp.Value;
		public string EthercatFileName { get; set; }

		/// <summary>
		/// Besides its title, Scale carries the INI key ENC_SCALE.
		/// </summary>
		public IniTitledProperty<double> Scale { get; }

		public MachineEthercatDcConfig DcConfig { get; }

		/// <summary>
		/// Parent is settable and is not set by the constructor. MachineEthercatDiagnostics reads
		/// it to name the amplifier node and to drop optional mappings whose axis has no parent or
		/// a faked parent.
		/// </summary>
		public MachineAxisConfig Parent { get; set; }

		#endregion Public Properties

		#region Public Constructors

		public MachineEthercatAxisConfig(string slaveId, string slaveType, double scale,
			MachineEthercatDcConfig dcConfig = null)
		{
			SlaveIdProp = new TitledProperty<string>("Ethercat Slave Id", slaveId);
			SlaveTypeProp = new TitledProperty<string>("Slave Type", slaveType);
			Scale = new IniTitledProperty<double>("Scale (cnts/unit)", "ENC_SCALE", scale);
			DcConfig = dcConfig;
		}

		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// Formats with the invariant culture, so the decimal separator is always '.'. For example,
		/// prefix "p" and Scale 1000.5 give "setp p.pos-scale 1000.5".
		/// </summary>
		public void AppendHalConfig(StringBuilder sb, string prefix)
		{
			sb.AppendUnixLine(FormattableString.Invariant($"setp {prefix}.pos-scale {Scale.Value}"));
		}

		/// <summary>
		/// Each of these connection methods hands a net and the pin name "prefix.&lt;pin&gt;" to
		/// HalHelpers.AppendHalNetConnection. For example, prefix "p" gives the pin "p.enable".
		/// </summary>
		public void AppendHalEnableConnection(StringBuilder sb, string prefix, string enableNet)
		{
			HalHelpers.AppendHalNetConnection(sb, enableNet, $"{prefix}.enable");
		}

		public void AppendHalFaultConnection(StringBuilder sb, string prefix, string faultNet)
		{
			HalHelpers.AppendHalNetConnection(sb, faultNet, $"{prefix}.fault");
		}

		public void AppendHalIndexConnection(StringBuilder sb, string prefix, string indexEnNet)
		{
			HalHelpers.AppendHalNetConnection(sb, indexEnNet, $"{prefix}.index-en");
		}

		public void AppendHalPosCmdConnection(StringBuilder sb, string prefix, string poscmdNet)
		{
			HalHelpers.AppendHalNetConnection(sb, poscmdNet, $"{prefix}.pos-cmd");
		}

		public void AppendHalPosFeedbackConnection(StringBuilder sb, string prefix, string posfbNet)
		{
			HalHelpers.AppendHalNetConnection(sb, posfbNet, $"{prefix}.pos-fb");
		}

		/// <summary>
		/// Does nothing unless EthercatSlaveType matches "SGD7S" under CompareLowerNoWhitespace. In
		/// that case it registers the runtime component "&lt;netprefix&gt;-tuning". Its nine tune
		/// pins are typed u32 and passed true. Its seven status pins are passed false.
		/// </summary>
		public void AppendHalGuiComps(StringBuilder sb, string prefix, string netprefix, MachineHalGuiCompsConfig machineHalGuiComps)
		{
			if (EthercatSlaveType.CompareLowerNoWhitespace("SGD7S"))
			{
				machineHalGuiComps.AppendRuntimeComponent(new MachineHalGuiCompConfig(
						$"{netprefix}-tuning",
						new[]
						{
							new MachineHalGuiPinConfig("tune-speed-k", $"{netprefix}.tune-speed-k", "u32", true),
							new MachineHalGuiPinConfig("tune-speed-i", $"{netprefix}.tune-speed-i", "u32", true),
							new MachineHalGuiPinConfig("tune-position-k", $"{netprefix}.tune-position-k", "u32", true),
							new MachineHalGuiPinConfig("tune-inertia", $"{netprefix}.tune-inertia", "u32", true),
							new MachineHalGuiPinConfig("tune-friction", $"{netprefix}.tune-friction", "u32", true),
							new MachineHalGuiPinConfig("tune-feedforward", $"{netprefix}.tune-feedforward", "u32", true),
							new MachineHalGuiPinConfig("tune-first-torque-time", $"{netprefix}.tune-first-torque-time", "u32", true),
							new MachineHalGuiPinConfig("tune-forward-torque-limit", $"{netprefix}.tune-forward-torque-limit", "u32", true),
							new MachineHalGuiPinConfig("tune-reverse-torque-limit", $"{netprefix}.tune-reverse-torque-limit", "u32", true),

							new MachineHalGuiPinConfig("stat-warning", $"{netprefix}.stat-warning", "bit", false),
							new MachineHalGuiPinConfig("stat-fault", $"{netprefix}.stat-fault", "bit", false),
							new MachineHalGuiPinConfig("stat-op-enabled", $"{netprefix}.stat-op-enabled", "bit", false),
							new MachineHalGuiPinConfig("stat-volt-enabled", $"{netprefix}.stat-volt-enabled", "bit", false),
							new MachineHalGuiPinConfig("tune-config-err", $"{netprefix}.tune-config-err", "bit", false),
							new MachineHalGuiPinConfig("error-code", $"{netprefix}.error-code", "u32", false),
							new MachineHalGuiPinConfig("stat-raw", $"{netprefix}.stat-raw", "u32", false),
						}));

				// Only the seven status pins get new nets, each named after the GUI pin and joined
				// to the drive pin of the same suffix under prefix. The tune pins get no net here.
				HalHelpers.AppendHalNewNetConnection(sb, $"{netprefix}.stat-warning", $"{prefix}.stat-warning");
				HalHelpers.AppendHalNewNetConnection(sb, $"{netprefix}.stat-fault", $"{prefix}.stat-fault");
				HalHelpers.AppendHalNewNetConnection(sb, $"{netprefix}.stat-op-enabled", $"{prefix}.stat-op-enabled");
				HalHelpers.AppendHalNewNetConnection(sb, $"{netprefix}.stat-volt-enabled", $"{prefix}.stat-volt-enabled");
				HalHelpers.AppendHalNewNetConnection(sb, $"{netprefix}.tune-config-err", $"{prefix}.tune-config-err");
				HalHelpers.AppendHalNewNetConnection(sb, $"{netprefix}.error-code", $"{prefix}.error-code");
				HalHelpers.AppendHalNewNetConnection(sb, $"{netprefix}.stat-raw", $"{prefix}.stat-raw");
			}


		}

		/// <summary>
		/// The reference values for OverlayOnBase: slave "Slave1", type "SGD7S", Scale 0 and no
		/// DcConfig.
		/// </summary>
		public static MachineEthercatAxisConfig GetDefaultConfig()
		{
			return new MachineEthercatAxisConfig("Slave1", "SGD7S", 0d, null);
		}

		/// <summary>
		/// A null base returns this same instance. Otherwise each property is overlaid from this
		/// instance, the base and the default into a new instance, and Scale also passes
		/// MCONF_DOUBLE_SCALED_VAR. The result does not carry over EthercatFileName or Parent. A
		/// base of any other type throws InvalidCastException at the cast.
		/// </summary>
		public object OverlayOnBase(object baseConfig)
		{
			if (baseConfig == null)
			{
				return this;
			}

			MachineEthercatAxisConfig defaultConfig = GetDefaultConfig();
			MachineEthercatAxisConfig mBaseConfig = (MachineEthercatAxisConfig)baseConfig;
			return new MachineEthercatAxisConfig(
				OverlayHelpers.OverlayOnBase(SlaveIdProp, mBaseConfig.SlaveIdProp, defaultConfig.SlaveIdProp),
				OverlayHelpers.OverlayOnBase(SlaveTypeProp, mBaseConfig.SlaveTypeProp, defaultConfig.SlaveTypeProp),
				OverlayHelpers.OverlayOnBase(Scale, mBaseConfig.Scale, defaultConfig.Scale, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
				OverlayHelpers.OverlayOnBase(DcConfig, mBaseConfig.DcConfig));
		}

		#endregion Public Methods
	}
}
