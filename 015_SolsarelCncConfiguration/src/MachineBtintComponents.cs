/*
 * Describes the btint_thc torch height control module and turns it into HAL text. The config keeps
 * four motion pin numbers, a minimum voltage, a dry-run net name and up to five optional GPIO
 * configs. The constructor drops any GPIO whose number is negative and registers the module's
 * update function on the servo thread. AppendHalModuleInstantiate emits the newinst line.
 * AppendHalEntry then wires the instance to motion pins, to the torch interface named by the
 * common components and to the Z axis nets. The JSON converter rebuilds configs through the same
 * constructor, so its GPIO filtering also applies on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration {
	/// <summary>
	/// The attribute routes all Newtonsoft serialization of this type through
	/// MachineBtintConfigJsonConverter below.
	/// </summary>
	[JsonConverter(typeof(MachineBtintConfigJsonConverter))]
	public class MachineBtintConfig : IHalInstancedModule, IMachineComponentConfig, IHalEntry {
		public const string HAL_MODULE = "btint_thc";
		public string ComponentConfigTitle => "Torch Interface";

		public int ComponentOutputPriority => 600;

		public string ModuleName { get { return HAL_MODULE; } }

		public string InstancePrefix => InstanceName;

		/// <summary>
		/// The name is fixed, so InstanceName, InstancePrefix and GetInstanceName all return this
		/// same string for every config.
		/// </summary>
		public string InstanceName { get { return "btint_thc0"; } }

		/// <summary>
		/// The constructor fills this list once, and nothing else in this class adds to it or
		/// removes from it.
		/// </summary>
		public IEnumerable<MachineHalFunctConfig> Functions { get { return this.funcs_; } }
		private readonly List<MachineHalFunctConfig> funcs_ = new List<MachineHalFunctConfig>();

		public IEnumerable<Type> Depends { get { return this.depends_; } }
		private readonly List<Type> depends_ = new List<Type>();

		/// <summary>
		/// Each motion number selects a two-digit motion pin in AppendHalEntry; for example, 2
		/// becomes motion.digital-in-02 for arc ok.
		/// </summary>
		public TitledProperty<int> ArcOkMotionNum { get; }

		public TitledProperty<int> ProgramArcVoltageMotionNum { get; }

		public TitledProperty<int> ThcEnableMotionNum { get; }

		public TitledProperty<int> TorchEnableMotionNum { get; }

		/// <summary>
		/// This value reaches the HAL output only in the LCEC branch of AppendHalEntry, written
		/// with one decimal place.
		/// </summary>
		public TitledProperty<double> ThcMinVoltage { get; }

		public TitledProperty<string> DryRunNet { get; }

		/// <summary>
		/// Connection to ark ok input on btint board
		/// </summary>
		public MachineGpioConfig ArcOkGpio { get; }

		/// <summary>
		/// Torch is on input from btint board
		/// </summary>
		public MachineGpioConfig TorchIsOnInputGpio { get; }

		/// <summary>
		/// Torch enable output to btint board
		/// </summary>
		public MachineGpioConfig TorchEnableGpio { get; }

		/// <summary>
		/// This is 10^6, that is 1,000,000. Because the field is static and not readonly, an
		/// assignment anywhere changes it for every instance.
		/// </summary>
		public static double BTINT_SCALED_VAR = Math.Pow(10, 6);

		/// <summary>
		/// Not typically used. We rely on smartSerial for this
		/// </summary>
		public MachineGpioConfig TorchBreakGpio { get; set; }
		/// <summary>
		/// Not typically used. We rely on smartSerial for this
		/// </summary>
		public MachineGpioConfig TorchBreakLoopbackGpio { get; set; }

		/// <summary>
		/// Wraps each scalar in a titled property. A GPIO is stored only when it is non-null and
		/// its GpioNum is zero or more; otherwise its property stays null, which is the test
		/// AppendHalEntry and WriteJson use to skip it. A GPIO numbered -1, for instance, is
		/// treated exactly like a missing one.
		/// </summary>
		public MachineBtintConfig(
			int arcokMotionNum,
			int programArcVoltageMotionNum,
			int thcEnableMotionNum,
			int torchEnableMotionNum,
			double thcMinVoltage,
			string dryRunNet,
			MachineGpioConfig arcOkGpio,
			MachineGpioConfig torchIsOnInputGpio,
			MachineGpioConfig torchEnableGpio,
			MachineGpioConfig torchBreakGpio,
			MachineGpioConfig torchBreakLoopbackGpio
			)
        {
			this.ArcOkMotionNum = new TitledProperty<int>($"Arc Ok Motion Number", arcokMotionNum);
			this.ProgramArcVoltageMotionNum = new TitledProperty<int>($"Arc Voltage Motion Number", programArcVoltageMotionNum);
			this.ThcEnableMotionNum = new TitledProperty<int>($"THC Enable Motion Number", thcEnableMotionNum);
			this.TorchEnableMotionNum = new TitledProperty<int>($"Torch Enable Motion Number", torchEnableMotionNum);
			this.ThcMinVoltage = new TitledProperty<double>($"THC Min Voltage", thcMinVoltage);

			this.DryRunNet = new TitledProperty<string>($"Dry Run Net", dryRunNet);

			if(arcOkGpio != null && arcOkGpio.GpioNum.Value >= 0) {
				this.ArcOkGpio = arcOkGpio;
			}
			if(torchIsOnInputGpio != null && torchIsOnInputGpio.GpioNum.Value >= 0) {
				this.TorchIsOnInputGpio = torchIsOnInputGpio;
			}
			if(torchEnableGpio != null && torchEnableGpio.GpioNum.Value >= 0) {
				this.TorchEnableGpio = torchEnableGpio;
			}
			if(torchBreakGpio != null && torchBreakGpio.GpioNum.Value >= 0) {
				this.TorchBreakGpio = torchBreakGpio;
			}
			if(torchBreakLoopbackGpio != null && torchBreakLoopbackGpio.GpioNum.Value >= 0) {
				this.TorchBreakLoopbackGpio = torchBreakLoopbackGpio;
			}

			// Add the module update to the servo thread function
			this.funcs_.Add(new MachineHalFunctConfig("update", "servo-thread", 800));
		}

		public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts) {
			// Emits one line, "newinst btint_thc btint_thc0"; opts is not consulted.
			sb.AppendUnixLine($"newinst {ModuleName} {InstanceName}");
		}

		/// <summary>
		/// Writes the HAL wiring in a fixed order: optional GPIOs first, then motion and status
		/// nets, the Z axis position and velocity nets, parameter nets, static pins taken from the
		/// Z axis INI entries, and finally the extra LCEC settings. AppendHalNewNetConnection is
		/// given a net name and two pin names, and the second may be null. AppendHalNetConnection
		/// adds one pin to a named net.
		/// </summary>
		public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComps, IEnumerable<ConfigKvp> opts) {
			sb.AppendIniComment($"Torch Interface");

			// get the torch interface instance name
			var torchIfName = commonComps.GetTorchIoInterface(this);
			// The interface name serves as the GPIO prefix and, once lowercased, is searched for
			// the substring lcec, so a name containing LCEC in any letter case sets isLcec.
			var mtLowerCase = torchIfName.ToLowerInvariant();
			var isLcec = mtLowerCase.Contains("lcec".ToLowerInvariant());

			// Connect module to motion controller and i/o
			sb.AppendHalNewNetConnection("arcok", $"{InstanceName}.arcok", FormattableString.Invariant($"motion.digital-in-{this.ArcOkMotionNum.Value:D2}"));

			if(this.ArcOkGpio != null) {
				// it is optional
				this.ArcOkGpio.AppendHalConfig(sb, torchIfName);
				// The GPIO's own config lines are written first, then its tag is joined to the
				// arcok-hw net; both are built from the torch interface name.
				sb.AppendHalNewNetConnection("arcok-hw", $"{this.ArcOkGpio.GetHalGpioTag(torchIfName)}", $"{InstanceName}.arcok-hw");
			}

			if(this.TorchEnableGpio != null) {
				// it is optional
				this.TorchEnableGpio.AppendHalConfig(sb, torchIfName);
				sb.AppendHalNewNetConnection("torch-enable", $"{InstanceName}.torch-en", $"{this.TorchEnableGpio.GetHalGpioTag(torchIfName)}");
			} else {
				// Without a torch-enable GPIO, the net is still created from the instance pin
				// alone, so torch-enable appears in the output either way.
				sb.AppendHalNewNetConnection("torch-enable", $"{InstanceName}.torch-en", null);
			}

			// When present, both break inputs join the same torch-break net; when neither is set,
			// this method adds nothing to that net.
			if(this.TorchBreakGpio != null) {
				// it is optional
				this.TorchBreakGpio.AppendHalConfig(sb, torchIfName);
				sb.AppendHalNetConnection("torch-break", this.TorchBreakGpio.GetHalGpioTag(torchIfName));
			}
			if(this.TorchBreakLoopbackGpio != null) {
				// it is optional
				this.TorchBreakLoopbackGpio.AppendHalConfig(sb, torchIfName);
				sb.AppendHalNetConnection("torch-break", this.TorchBreakLoopbackGpio.GetHalGpioTag(torchIfName));
			}

			// With the default TorchEnableMotionNum of 2, this source pin is
			// motion.digital-out-02. D2 sets a minimum of two digits, so 12 prints as 12 and 120
			// keeps all three digits.
			sb.AppendHalNewNetConnection("torch-on-prog", FormattableString.Invariant($"motion.digital-out-{this.TorchEnableMotionNum.Value:D2}"), $"{InstanceName}.torch-on");
			sb.AppendHalNetConnection("torch-on-man", $"{InstanceName}.force-torch-on");

			// Nets given a null second pin are created holding just this instance's pin.
			sb.AppendHalNewNetConnection("thc-edge-lock", $"{InstanceName}.edge-lock", null);
			sb.AppendHalNewNetConnection("thc-samp-en", $"{InstanceName}.sample-en", null);

			sb.AppendHalNetConnection("raw-arcv", $"{InstanceName}.raw-arcv");
			sb.AppendHalNewNetConnection("thc-arcv", $"{InstanceName}.arcv", null);
			sb.AppendHalNewNetConnection("thc-arcv-slope", $"{InstanceName}.arcv-slope", null);
			sb.AppendHalNewNetConnection("thc-pierce-volt", $"{InstanceName}.pierce-volt", null);
			sb.AppendHalNewNetConnection("thc-prog-arcv", FormattableString.Invariant($"motion.analog-out-{this.ProgramArcVoltageMotionNum.Value:D2}"), $"{InstanceName}.prog-arcv");

			sb.AppendHalNewNetConnection("thc-req-arcv", $"{InstanceName}.req-arcv", null);
			sb.AppendHalNewNetConnection("thc-req-arcvof", $"{InstanceName}.req-arcv-off", null);
			sb.AppendHalNewNetConnection("thc-samp-arcv", $"{InstanceName}.samp-arcv", null);
			sb.AppendHalNewNetConnection("thc-case", $"{InstanceName}.thc-case", null);

			sb.AppendHalNewNetConnection("mach-cvel", "motion.current-vel", $"{InstanceName}.cur-vel");
			sb.AppendHalNewNetConnection("mach-rvel", "motion.requested-vel", $"{InstanceName}.req-vel");

			// connect the z position/velocity to sample inputs and outputs
			var zCoordLower = commonComps.ZAxis.Coordinate.Value.ToLowerInvariant();

			// Net names start with the Z coordinate in lower case; a coordinate of Z gives
			// z-motion-pos-cmd, z-joint-vel-cmd, z-joint-pos-cmd and z-homed.
			sb.AppendHalNetConnection($"{zCoordLower}-motion-pos-cmd", $"{InstanceName}.z-pos-in");
			sb.AppendHalNetConnection($"{zCoordLower}-joint-vel-cmd", $"{InstanceName}.z-vel-in");
			sb.AppendHalNetConnection($"{zCoordLower}-joint-pos-cmd", $"{InstanceName}.z-joint-pos-in");
			sb.AppendHalNetConnection($"{zCoordLower}-homed", $"{InstanceName}.z-homed");
			sb.AppendHalNewNetConnection($"{zCoordLower}-pos-cmd", $"{InstanceName}.z-pos-out", null);

			// Scale proportionally zero check
			if(commonComps.ZAxis?.EthercatAxisConfig?.Scale.Value.IsEqual(0, Math.Pow(10, 6)) ?? true) {
				// In this branch the commanded-position net also takes the axis motor feedback
				// pin, and the instance's own pos-cmd output feeds back into z-pos-fb-in. With a Z
				// axis index of 2, the pin is axis.2.motor-pos-fb.
				sb.AppendHalNetConnection($"{zCoordLower}-motion-pos-cmd", $"axis.{commonComps.ZAxis.Index.Value}.motor-pos-fb");
				sb.AppendHalNetConnection($"{zCoordLower}-pos-cmd", $"{InstanceName}.z-pos-fb-in");
			} else {
				// join the motor position to the passthrough motor monitoring
				sb.AppendHalNewNetConnection("thc-z-pos-fb", $"{InstanceName}.z-pos-fb", $"axis.{commonComps.ZAxis.Index.Value}.motor-pos-fb");
				// Here z-pos-fb-in is fed from the separate coordinate pos-fb net rather than from
				// the instance's own position output.
				sb.AppendHalNetConnection($"{zCoordLower}-pos-fb", $"{InstanceName}.z-pos-fb-in");
			}

			// The remaining plain connections attach instance pins to nets by name only; this
			// method never declares thc-z-off, dry-run, the tuning nets or the arc-ok nets itself.
			sb.AppendHalNetConnection("thc-z-off", $"{InstanceName}.z-offset");
			sb.AppendHalNetConnection("thc-z-offvel", $"{InstanceName}.z-offvel");
			sb.AppendHalNewNetConnection("thc-prev-err", $"{InstanceName}.prev-err", null);

			sb.AppendHalNewNetConnection("thc-en", FormattableString.Invariant($"motion.digital-out-{this.ThcEnableMotionNum.Value:D2}"), $"{InstanceName}.enable");
			sb.AppendHalNewNetConnection("thc-lockout", $"{InstanceName}.lockout", null);

			sb.AppendHalNetConnection("dry-run", $"{InstanceName}.dry-run");
			sb.AppendHalNetConnection("thc-sample-en", $"{InstanceName}.use-sampling");
			sb.AppendHalNetConnection("thc-safe-ctrl", $"{InstanceName}.safe-ctrl");

			sb.AppendHalNetConnection("thc-vel-tol", $"{InstanceName}.vel-tol");
			sb.AppendHalNetConnection("thc-samp-vel-thresh", $"{InstanceName}.sampling-vel-thresh");
			sb.AppendHalNetConnection("thc-volt-tol", $"{InstanceName}.volt-tol");

			sb.AppendHalNetConnection("thc-kp", $"{InstanceName}.correction-kp");
			sb.AppendHalNetConnection("thc-kd", $"{InstanceName}.correction-kd");
			sb.AppendHalNetConnection("thc-zvlim", $"{InstanceName}.vlim");

			sb.AppendHalNetConnection("thc-pos-slope", $"{InstanceName}.plasma-pos-edge-slope");
			sb.AppendHalNetConnection("thc-edge-bound", $"{InstanceName}.plasma-edge-bound-width");

			sb.AppendHalNetConnection("thc-sample-slope", $"{InstanceName}.plasma-sample-slope");
			sb.AppendHalNetConnection("thc-mat-top", $"{InstanceName}.mat-top");

			sb.AppendHalNetConnection("arcok-sw", $"{InstanceName}.arcok-sw");
			sb.AppendHalNetConnection("thc-softarc-en", $"{InstanceName}.use-soft-arc");
			sb.AppendHalNetConnection("thc-arcok-volt", $"{InstanceName}.arcok-volt");
			sb.AppendHalNetConnection("thc-arcok-ms", $"{InstanceName}.arcok-ms");

			sb.AppendHalNetConnection("flameout", $"{InstanceName}.flame-out-detect");
			sb.AppendHalNetConnection("flameout-ms", $"{InstanceName}.flame-out-ms");

			// add in overriding params from z motor max velocity, accels, and limits
			sb.AppendStaticHalPinSetting($"{InstanceName}.z-ini-max", $"[{commonComps.ZAxis.IniSectionTitle}]({commonComps.ZAxis.MaxLimit.Key})");
			sb.AppendStaticHalPinSetting($"{InstanceName}.z-ini-min", $"[{commonComps.ZAxis.IniSectionTitle}]({commonComps.ZAxis.MinLimit.Key})");
			sb.AppendStaticHalPinSetting($"{InstanceName}.z-maxv", $"[{commonComps.ZAxis.IniSectionTitle}]({commonComps.ZAxis.MaxVelocity.Key})");
			sb.AppendStaticHalPinSetting($"{InstanceName}.z-acc", $"[{commonComps.ZAxis.IniSectionTitle}]({commonComps.ZAxis.MaxAcceleration.Key})");

			if(isLcec) {
				// LCEC needs an additional bit of configuration
				// NOTE: For some reason the THC wants the raw unscaled adc signal. Not scaled by voltage divider ratio
				// NOTE: For some reason it appears that we want the modparam to be linked to this instanced THC instead of the instance with the branded name
				// It doesn't seem to have an negative effect on the non-LCEC THC projects
				sb.AppendHalNetConnection("raw-arcv", $"{torchIfName}.arcv");
				// F1 under invariant culture writes one decimal with a dot, so the default 25.0
				// prints as 25.0 and 24.96 also prints as 25.0.
				sb.AppendStaticHalPinSetting($"{torchIfName}.plasma-minvolt", FormattableString.Invariant($"{ThcMinVoltage.Value:F1}"));

				// this has been promoted to MT to allow more customizations
				sb.AppendHalNetConnection("thc-div", $"{torchIfName}.plasma-divisor");

				// add a setp to the cfg that is private until it becomes a value we want to graph
				sb.AppendUnixLine($"setp {torchIfName}.probe-gain 45");
			}
		}

		/// <summary>
		/// The defaults wire arc ok to digital input 02, torch enable to digital output 02, THC
		/// enable to output 01 and programmed arc voltage to analog output 00. Every GPIO is left
		/// null, so only the bare torch-enable net is produced.
		/// </summary>
		public static MachineBtintConfig GetDefaultConfig() {
			return new MachineBtintConfig(
				arcokMotionNum: 2,
				programArcVoltageMotionNum: 0,
				thcEnableMotionNum: 1,
				torchEnableMotionNum: 2,
				thcMinVoltage: 25.0,
				dryRunNet: "dry-run",
				arcOkGpio: null,
				torchIsOnInputGpio: null,
				torchEnableGpio: null,
				torchBreakGpio: null,
				torchBreakLoopbackGpio: null
				);
		}

		/// <summary>
		/// The argument is ignored.
		/// </summary>
		public string GetInstanceName(object arg) {
			return this.InstanceName;
		}
	}

	/// <summary>
	/// Serializes MachineBtintConfig as a flat object of its values. It rebuilds the config through
	/// the public constructor, so a loaded config goes through the same GPIO filtering as a new
	/// one.
	/// </summary>
	public class MachineBtintConfigJsonConverter : JsonConverter {
		public override bool CanConvert(Type objectType) {
			return objectType == typeof(MachineBtintConfig);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			var j = JObject.Load(reader);
			// Missing values are not taken from GetDefaultConfig. The third arguments passed here
			// are 0, 0.0 or an empty string, not 2, 1 or 25.0.
			var arcOkMotionNum = JsonHelpers.ReadProperty<int>(j, nameof(MachineBtintConfig.ArcOkMotionNum), 0);
			var progArcVoltageMotionNum = JsonHelpers.ReadProperty<int>(j, nameof(MachineBtintConfig.ProgramArcVoltageMotionNum), 0);
			var thcEnableMotionNum = JsonHelpers.ReadProperty<int>(j, nameof(MachineBtintConfig.ThcEnableMotionNum), 0);
			var torchEnableMotionNum = JsonHelpers.ReadProperty<int>(j, nameof(MachineBtintConfig.TorchEnableMotionNum), 0);
			var thcMinVoltage = JsonHelpers.ReadProperty<double>(j, nameof(MachineBtintConfig.ThcMinVoltage), 0.0);
			var dryRunNetName = JsonHelpers.ReadProperty<string>(j, nameof(MachineBtintConfig.DryRunNet), string.Empty);

			// GPIO entries are read without a third argument. A GPIO read here with a negative
			// number is still dropped by the constructor.
			var arcokGpio = JsonHelpers.ReadProperty<MachineGpioConfig>(j, nameof(MachineBtintConfig.ArcOkGpio));
			var torchIsOnInputGpio = JsonHelpers.ReadProperty<MachineGpioConfig>(j, nameof(MachineBtintConfig.TorchIsOnInputGpio));
			var torchEnableGpio = JsonHelpers.ReadProperty<MachineGpioConfig>(j, nameof(MachineBtintConfig.TorchEnableGpio));
			var torchBreakGpio = JsonHelpers.ReadProperty<MachineGpioConfig>(j, nameof(MachineBtintConfig.TorchBreakGpio));
			var torchBreakLoopGpio = JsonHelpers.ReadProperty<MachineGpioConfig>(j, nameof(MachineBtintConfig.TorchBreakLoopbackGpio));

			var val = new MachineBtintConfig(arcokMotionNum: arcOkMotionNum,
				programArcVoltageMotionNum: progArcVoltageMotionNum,
				thcEnableMotionNum: thcEnableMotionNum,
				torchEnableMotionNum: torchEnableMotionNum,
				thcMinVoltage: thcMinVoltage,
				dryRunNet:dryRunNetName,
				arcOkGpio: arcokGpio,
				torchIsOnInputGpio: torchIsOnInputGpio,
				torchEnableGpio: torchEnableGpio,
				torchBreakGpio: torchBreakGpio,
				torchBreakLoopbackGpio: torchBreakLoopGpio
				);

			return val;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			var v = value as MachineBtintConfig;
			if(v == null) {
				return;
			}

			// The type property comes first, followed by the six scalar values, each written with
			// a null serializer.
			writer.WriteStartObject();
			JsonHelpers.WriteTypeProperty<MachineBtintConfig>(writer, v);
			JsonHelpers.WriteProperty<int>(writer, nameof(MachineBtintConfig.ArcOkMotionNum), v.ArcOkMotionNum, null);
			JsonHelpers.WriteProperty<int>(writer, nameof(MachineBtintConfig.ProgramArcVoltageMotionNum), v.ProgramArcVoltageMotionNum, null);
			JsonHelpers.WriteProperty<int>(writer, nameof(MachineBtintConfig.ThcEnableMotionNum), v.ThcEnableMotionNum, null);
			JsonHelpers.WriteProperty<int>(writer, nameof(MachineBtintConfig.TorchEnableMotionNum), v.TorchEnableMotionNum, null);
			JsonHelpers.WriteProperty<double>(writer, nameof(MachineBtintConfig.ThcMinVoltage), v.ThcMinVoltage, null);
			JsonHelpers.WriteProperty<string>(writer, nameof(MachineBtintConfig.DryRunNet), v.DryRunNet, null);

			// A GPIO is written only when set, so one that was never given or was dropped by the
			// constructor is absent from the JSON.
			if(v.ArcOkGpio != null) {
				JsonHelpers.WriteProperty(writer, nameof(MachineBtintConfig.ArcOkGpio), v.ArcOkGpio, serializer);
			}
			if(v.TorchIsOnInputGpio != null) {
				JsonHelpers.WriteProperty(writer, nameof(MachineBtintConfig.TorchIsOnInputGpio), v.TorchIsOnInputGpio, serializer);
			}
			if(v.TorchEnableGpio != null) {
				JsonHelpers.WriteProperty(writer, nameof(MachineBtintConfig.TorchEnableGpio), v.TorchEnableGpio, serializer);
			}
			if(v.TorchBreakGpio != null) {
				JsonHelpers.WriteProperty(writer, nameof(MachineBtintConfig.TorchBreakGpio), v.TorchBreakGpio, serializer);
			}
			if(v.TorchBreakLoopbackGpio != null) {
				JsonHelpers.WriteProperty(writer, nameof(MachineBtintConfig.TorchBreakLoopbackGpio), v.TorchBreakLoopbackGpio, serializer);
			}

			writer.WriteEndObject();
		}
	}
}
