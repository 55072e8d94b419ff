using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Configuration for a single auxiliary (non-motion) digital input.
	/// For each entry, we create a digital-in statement, and then the motion.digital-in
	/// pin is connected explicitly afterwards.
	/// </summary>
	[JsonConverter(typeof(MachineAuxInputConfigJsonConverter))]
	public class MachineAuxInputConfig : IHalEntry, IOverlayableConfig, IOptionTaggable
	{
		/// <summary>
		/// Identifier for the input.
		/// In practice, this is identical to the motion input number;
		/// in any event, it must be unique among all user-defined aux inputs.
		/// </summary>
		/// <remarks>The signal name for connections derived from this identifier
		/// shall be &["auxin{UserInputNumber}"]</remarks>
		public TitledProperty<int> UserInputNumber { get; }

		/// <summary>
		/// Configuration for the pin. This shall be non null.
		/// </summary>
		public MachineGpioConfig Input { get; }

		/// <summary>
		/// Motion digital-in number; 256 or more means the input is not connected to motion.
		/// </summary>
		public TitledProperty<int> MotionInputNumber { get; }

		/// <summary>
		/// If not null/empty, then an HAL 'net' statement connecting this motion input
		/// will emitted with this value as the net tag.
		/// </summary>
		public TitledProperty<string> NetNameOverride { get; }

		/// <summary>
		/// Task-owned display label for profile UI.
		/// </summary>
		public TitledProperty<string> DisplayName { get; }

		public TitledProperty<string> OptionGroupProp { get; }

		public TitledProperty<string> OptionValueProp { get; }

		public string OptionGroup => OptionGroupProp.Value;

		public string OptionValue => OptionValueProp.Value;

		public MachineAuxInputConfig(
			int userInputNum,
			int gpioNum,
			bool inverted,
			int motionInputNum,
			string netnameOverride = null,
			string displayName = null,
			string optionGroup = null,
			string optionValue = null)
			: this(userInputNum, new MachineGpioConfig(gpioNum, false, inverted, string.Empty), motionInputNum, netnameOverride, displayName, optionGroup, optionValue)
		{
			// Nothing to do here
		}

		public MachineAuxInputConfig(
			int userInputNum,
			MachineGpioConfig input,
			int motionInputNum,
			string netnameOverride = null,
			string displayName = null,
			string optionGroup = null,
			string optionValue = null)
		{
			UserInputNumber = new TitledProperty<int>("User Input Number", userInputNum);
			Input = input;
			MotionInputNumber = new TitledProperty<int>("Motion Input Number", motionInputNum);
			// Text values are trimmed so stray spaces don't change net names or option matching;
			// null stays null.
			NetNameOverride = new TitledProperty<string>("Net Name Override", netnameOverride?.Trim());
			DisplayName = new TitledProperty<string>("Display Name", displayName?.Trim());
			OptionGroupProp = new TitledProperty<string>("Option Group", optionGroup?.Trim());
			OptionValueProp = new TitledProperty<string>("Option Value", optionValue?.Trim());
		}

		/// <summary>
		/// Gets the net name associated with this input.
		/// If NetNameOverride is null or empty, then the result shall be "auxin{UserInputNumber}",
		/// otherwise it shall be NetNameOverride.
		/// </summary>
		/// <returns></returns>
		public string GetNetName()
		{
			if (!string.IsNullOrEmpty(NetNameOverride.Value))
				return NetNameOverride.Value;

			return $"auxin{UserInputNumber.Value}";
		}

		/// <summary>
		/// Copy with option tags cleared, for an input already chosen as the active option so it no
		/// longer reads as tagged.
		/// </summary>
		public MachineAuxInputConfig AsResolvedActiveInput()
		{
			return new MachineAuxInputConfig(
				UserInputNumber.Value,
				Input,
				MotionInputNumber.Value,
				NetNameOverride.Value,
				DisplayName.Value,
				null,
				null);
		}

		public void AppendHalEntry(
			StringBuilder sb,
			MachineConfigCommonComponents commonComponents,
			IEnumerable<ConfigKvp> opts)
		{
			// May return null, in which case no digital-in block is written for this input.
			var inst = commonComponents.GetGpioInstance(Input);

			var netname = GetNetName();
			sb.AppendIniComment($"Auxiliary Input {netname}");
			// Three cases: a GPIO and motion input wired together; a GPIO number of 256 or more,
			// where the net is only joined to the motion pin; and a motion number of 256 or more,
			// where only the GPIO net is made. Below 256 the motion pin is zero-padded to two
			// digits, so 5 gives motion.digital-in-05.
			if (MotionInputNumber.Value < 256)
			{
				if (Input.GpioNum.Value < 256)
				{
					if (inst != null)
					{
						Input.AppendHalConfig(sb, inst, -1);
						HalHelpers.AppendHalNewNetConnection(
							sb,
							netname,
							FormattableString.Invariant($"motion.digital-in-{MotionInputNumber.Value:D2}"),
							Input.GetHalGpioTag(inst, -1));
					}
				}
				else
				{
					// Just connect the motion input and net.
					// No digital-in instance exists
					HalHelpers.AppendHalNetConnection(sb, netname, FormattableString.Invariant($"motion.digital-in-{MotionInputNumber.Value:D2}"));
				}
			}
			else
			{
				// Without a GPIO instance in this case nothing is emitted but the comment.
				if (Input.GpioNum.Value < 256 && inst != null)
				{
					// This input is being used only for the digital-in instance, with no motion integration.
					Input.AppendHalConfig(sb, inst, -1);
					HalHelpers.AppendHalNewNetConnection(sb, netname, Input.GetHalGpioTag(inst, -1));
				}
			}
		}

		public static MachineAuxInputConfig GetDefaultConfig()
		{
			// Empty strings rather than null, so overlay comparisons with trimmed profile values
			// line up.
			return new MachineAuxInputConfig(0, new MachineGpioConfig(0, false, false, string.Empty), 0, string.Empty, string.Empty, string.Empty, string.Empty);
		}

		/// <inheritdoc />
		public object OverlayOnBase(object baseConfig)
		{
			if (baseConfig == null)
				return this;

			var defaultCfg = GetDefaultConfig();
			var baseCfg = (MachineAuxInputConfig)baseConfig;
			// The Input overlay takes no default, unlike the scalar properties.
			return new MachineAuxInputConfig(
				OverlayHelpers.OverlayOnBase(UserInputNumber, baseCfg.UserInputNumber, defaultCfg.UserInputNumber),
				OverlayHelpers.OverlayOnBase(Input, baseCfg.Input),
				OverlayHelpers.OverlayOnBase(MotionInputNumber, baseCfg.MotionInputNumber, defaultCfg.MotionInputNumber),
				OverlayHelpers.OverlayOnBase(NetNameOverride, baseCfg.NetNameOverride, defaultCfg.NetNameOverride),
				OverlayHelpers.OverlayOnBase(DisplayName, baseCfg.DisplayName, defaultCfg.DisplayName),
				OverlayHelpers.OverlayOnBase(OptionGroupProp, baseCfg.OptionGroupProp, defaultCfg.OptionGroupProp),
				OverlayHelpers.OverlayOnBase(OptionValueProp, baseCfg.OptionValueProp, defaultCfg.OptionValueProp)
				);
		}
	}

	/// <summary>
	/// Converter for reading/writing <see cref="MachineAuxInputConfig"/> documents
	/// </summary>
	public class MachineAuxInputConfigJsonConverter : JsonConverter
	{
		public override bool CanConvert(System.Type objectType) =>
			objectType == typeof(MachineAuxInputConfig);

		public override object ReadJson(
			JsonReader reader,
			System.Type objectType,
			object existingValue,
			JsonSerializer serializer)
		{
			var obj = JObject.Load(reader);
			// Missing numbers read as -1, which differs from the default config's 0, so an absent
			// value is not mistaken for unset during overlay.
			var userInputNumber = JsonHelpers.ReadProperty(obj, "UserInputNumber", -1);
			var input = JsonHelpers.ReadProperty<MachineGpioConfig>(obj, "Input");
			var motionInputnumber = JsonHelpers.ReadProperty(obj, "MotionInputNumber", -1);
			var netnameOverride = JsonHelpers.ReadProperty(obj, "NetNameOverride", string.Empty);
			var displayName = JsonHelpers.ReadProperty(obj, "DisplayName", string.Empty);
			var optionGroup = JsonHelpers.ReadProperty<string>(obj, "OptionGroupProp");
			var optionValue = JsonHelpers.ReadProperty<string>(obj, "OptionValueProp");
			return new MachineAuxInputConfig(
				userInputNumber,
				input,
				motionInputnumber,
				netnameOverride,
				displayName,
				optionGroup,
				optionValue);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var cfg = value as MachineAuxInputConfig;
			if (cfg == null)
				return;

			writer.WriteStartObject();
			JsonHelpers.WriteProperty(writer, "UserInputNumber", cfg.UserInputNumber);
			JsonHelpers.WriteProperty(writer, "Input", cfg.Input, serializer);
			JsonHelpers.WriteProperty(writer, "MotionInputNumber", cfg.MotionInputNumber);
			if (!string.IsNullOrEmpty(cfg.NetNameOverride.Value))
				JsonHelpers.WriteProperty(writer, "NetNameOverride", cfg.NetNameOverride);
			if (!string.IsNullOrEmpty(cfg.DisplayName.Value))
				JsonHelpers.WriteProperty(writer, "DisplayName", cfg.DisplayName);
			if (!string.IsNullOrEmpty(cfg.OptionGroup))
				JsonHelpers.WriteProperty(writer, "OptionGroupProp", cfg.OptionGroupProp);
			if (!string.IsNullOrEmpty(cfg.OptionValue))
				JsonHelpers.WriteProperty(writer, "OptionValueProp", cfg.OptionValueProp);
			writer.WriteEndObject();
		}
	}
}
