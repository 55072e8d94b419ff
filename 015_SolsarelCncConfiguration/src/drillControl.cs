/*
 * Configures drill purge control. It instantiates the drill control module, plus an inverter when
 * the user purge input is active low. It wires an optional user purge GPIO and the per-drill nets,
 * and registers a GUI component that shows the enable, target and per-drill status nets. Drills
 * are numbered from 1 to DrillCount in both the HAL nets and the GUI pins. Functions,
 * AppendHalModuleInstantiate and AppendHalEntry must all read the active-low flag the same way,
 * since each adds or refers to the drill-purge-not instance. OverlayOnBase merges this config onto
 * a base, and the JSON converter leaves out the active-low flag when it holds its default of true.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    [Newtonsoft.Json.JsonConverter(typeof(MachineDrillControlConfigJsonConverter))]
    public class MachineDrillControlConfig : IMachineComponentConfig, IHalModule, IHalEntry, IOverlayableConfig, IGpioClaimProvider, IKeyedConfig
    {
        /// <summary>
        /// Fixed key drill-control, the same for every instance.
        /// </summary>
        public TitledProperty<string> Key { get; } = new TitledProperty<string>("Key", ConfigKey);

        public const string ConfigKey = "drill-control";
        public const string Module = "solsarel_drill_control";
        public const string InstanceName = "drillctl";
        public const string GuiComponentName = "gui-drill";
        public const string EnableNet = "drill-purge-en";
        public const string UserPurgeRawNet = "drill-purge-user-raw";
        public const string UserPurgeNet = "drill-purge-user";
        public const string UserPurgeTargetNet = "drill-user-purge-target";

        public string ComponentConfigTitle => "Drill Control";
        public int ComponentOutputPriority => 299;

        public TitledProperty<int> DrillCount { get; }
        public MachineGpioConfig UserPurgeInput { get; } // Optional. Constructed with GpioNum = -1 and Port empty if not used.
        public TitledProperty<bool> UserPurgeInputActiveLow { get; }

        public MachineDrillControlConfig(int drillCount, MachineGpioConfig userPurgeInput, bool userPurgeInputActiveLow = true)
        {
            DrillCount = new TitledProperty<int>("Drill Count", drillCount);
            UserPurgeInput = userPurgeInput;
            UserPurgeInputActiveLow = new TitledProperty<bool>("User Purge Input Active Low", userPurgeInputActiveLow);
        }

        public string ModuleName => Module;
        public string InstancePrefix => InstanceName;

        /// <summary>
        /// The not instance's function is yielded only when the input is active low, matching the
        /// newinst in AppendHalModuleInstantiate. The drill module's function is always yielded.
        /// </summary>
        public IEnumerable<MachineHalFunctConfig> Functions
        {
            get
            {
                if (UserPurgeInputActiveLow.Value)
                {
                    yield return new MachineHalFunctConfig("funct", "servo-thread", 253, "drill-purge-not");
                }
                yield return new MachineHalFunctConfig("funct", "servo-thread", 252, InstanceName);
            }
        }

        public IEnumerable<Type> Depends => new[] { typeof(MachineMotionConfig) };

        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            if (UserPurgeInputActiveLow.Value)
            {
                sb.AppendUnixLine("newinst not drill-purge-not");
            }

            // Pin count is one more than the drill count, so DrillCount 2 gives pincount=3. The
            // invariant format keeps the number free of culture formatting.
            sb.AppendUnixLine(FormattableString.Invariant($"newinst {ModuleName} {InstanceName} pincount={DrillCount.Value + 1}"));
        }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendIniComment("Drill Control");

            // Input wiring needs a non-null config, a GpioNum of 0 or more, and a GPIO instance
            // found by the common components. If any of these is missing, drillctl.user-purge-in
            // is left unconnected here.
            if ((UserPurgeInput != null) && (UserPurgeInput.GpioNum.Value >= 0))
            {
                var userPurgeInstName = commonComponents.GetGpioInstance(UserPurgeInput);
                if (userPurgeInstName != null)
                {
                    UserPurgeInput.AppendHalConfig(sb, userPurgeInstName);
                    // Active low: the raw GPIO goes through drill-purge-not, and its output drives
                    // drill-purge-user, so the module sees true while the input is low.
                    if (UserPurgeInputActiveLow.Value)
                    {
                        sb.AppendHalNewNetConnection(UserPurgeRawNet, UserPurgeInput.GetHalGpioTag(userPurgeInstName), $"drill-purge-not.in");
                        sb.AppendHalNewNetConnection(UserPurgeNet, "drill-purge-not.out", $"drillctl.user-purge-in");
                    }
                    else
                    {
                        sb.AppendHalNewNetConnection(UserPurgeNet, UserPurgeInput.GetHalGpioTag(userPurgeInstName), $"drillctl.user-purge-in");
                    }
                }
            }

            // The enable and target nets are connected whether or not a purge input exists. The
            // GUI component drives both through pins with isOutput true.
            sb.AppendHalNetConnection(EnableNet, $"drillctl.enable");
            sb.AppendHalNetConnection(UserPurgeTargetNet, $"drillctl.user-purge-target");

            // For DrillCount 2 this writes blocks for drill1 and drill2, addressing
            // drillctl.drill.1.* and drillctl.drill.2.*. A count of 0 or less writes none.
            for (int i = 1; i <= DrillCount.Value; ++i)
            {
                sb.AppendUnixNewLine();
                sb.AppendIniComment(FormattableString.Invariant($"Drill {i} control"));
                // The first three lines use AppendHalNetConnection and the last six use
                // AppendHalNewNetConnection. Several of the latter nets, such as
                // drill1-purged-out, are the ones the GUI pins read.
                sb.AppendHalNetConnection(FormattableString.Invariant($"drill{i}-purge-cont"), FormattableString.Invariant($"{InstanceName}.drill.{i}.lift-cmd"));
                sb.AppendHalNetConnection(FormattableString.Invariant($"drill{i}-purged"), FormattableString.Invariant($"{InstanceName}.drill.{i}.purged"));
                sb.AppendHalNetConnection(FormattableString.Invariant($"drill{i}-overload"), FormattableString.Invariant($"{InstanceName}.drill.{i}.overload"));
                sb.AppendHalNewNetConnection(FormattableString.Invariant($"drill{i}-lift-cmd"), FormattableString.Invariant($"{InstanceName}.drill.{i}.lift-out"));
                sb.AppendHalNewNetConnection(FormattableString.Invariant($"drill{i}-user-purge-active"), FormattableString.Invariant($"{InstanceName}.drill.{i}.user-purge-active"));
                sb.AppendHalNewNetConnection(FormattableString.Invariant($"drill{i}-motion-lift-active"), FormattableString.Invariant($"{InstanceName}.drill.{i}.motion-lift-active"));
                sb.AppendHalNewNetConnection(FormattableString.Invariant($"drill{i}-effective-lift-cmd"), FormattableString.Invariant($"{InstanceName}.drill.{i}.effective-lift-cmd"));
                sb.AppendHalNewNetConnection(FormattableString.Invariant($"drill{i}-purged-out"), FormattableString.Invariant($"{InstanceName}.drill.{i}.purged-out"));
                sb.AppendHalNewNetConnection(FormattableString.Invariant($"drill{i}-overload-out"), FormattableString.Invariant($"{InstanceName}.drill.{i}.overload-out"));
            }

            // No GUI component is added when the common components have no GUI provider.
            commonComponents.HalGuiCompProvider?.AppendRuntimeComponent(CreateGuiComponentConfig());
        }

        /// <summary>
        /// Builds three shared pins, then six per drill, so two drills give 15 pins. The enable and
        /// target pins have isOutput true; user-in and every per-drill pin have it false.
        /// </summary>
        public MachineHalGuiCompConfig CreateGuiComponentConfig()
        {
            var pins = new List<MachineHalGuiPinConfig>
            {
                new MachineHalGuiPinConfig("enable", EnableNet, "bit", isOutput: true),
                new MachineHalGuiPinConfig("user-purge-target", UserPurgeTargetNet, "s32", isOutput: true),
                new MachineHalGuiPinConfig("user-in", UserPurgeNet, "bit", isOutput: false),
            };

            for (int i = 1; i <= DrillCount.Value; ++i)
            {
                pins.Add(new MachineHalGuiPinConfig(FormattableString.Invariant($"drill{i}-enable"), FormattableString.Invariant($"drill{i}-enable"), "bit", isOutput: false));
                pins.Add(new MachineHalGuiPinConfig(FormattableString.Invariant($"drill{i}-purged"), FormattableString.Invariant($"drill{i}-purged-out"), "bit", isOutput: false));
                pins.Add(new MachineHalGuiPinConfig(FormattableString.Invariant($"drill{i}-overload"), FormattableString.Invariant($"drill{i}-overload-out"), "bit", isOutput: false));
                pins.Add(new MachineHalGuiPinConfig(FormattableString.Invariant($"drill{i}-user-purge-active"), FormattableString.Invariant($"drill{i}-user-purge-active"), "bit", isOutput: false));
                pins.Add(new MachineHalGuiPinConfig(FormattableString.Invariant($"drill{i}-motion-lift-active"), FormattableString.Invariant($"drill{i}-motion-lift-active"), "bit", isOutput: false));
                pins.Add(new MachineHalGuiPinConfig(FormattableString.Invariant($"drill{i}-effective-lift-cmd"), FormattableString.Invariant($"drill{i}-effective-lift-cmd"), "bit", isOutput: false));
            }

            return new MachineHalGuiCompConfig(GuiComponentName, pins);
        }

        /// <summary>
        /// Yields at most one claim, using the same GpioNum check that AppendHalEntry applies to
        /// the input.
        /// </summary>
        public IEnumerable<GpioClaim> GetGpioClaims() {
            if(UserPurgeInput!=null&&UserPurgeInput.GpioNum.Value>=0) {yield return GpioClaim.From(UserPurgeInput,"MachineDrillControlConfig.UserPurgeInput");}
        }

		/// <summary>
		/// Defaults: one drill and an active-low user purge input.
		/// </summary>
		public static MachineDrillControlConfig GetDefaultConfig() => new MachineDrillControlConfig(1, new MachineGpioConfig(0, false, false, string.Empty), true);

        /// <summary>
        /// A null base returns this instance unchanged. Otherwise the base must be a
        /// MachineDrillControlConfig, or the cast throws InvalidCastException. Each value is merged
        /// through OverlayHelpers; defaults are passed for the count and the active-low flag but
        /// not for the GPIO config.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null) { return this; }

            var defaults = GetDefaultConfig();
            var b = (MachineDrillControlConfig)baseConfig;
            return new MachineDrillControlConfig(
                OverlayHelpers.OverlayOnBase(DrillCount, b.DrillCount, defaults.DrillCount),
                OverlayHelpers.OverlayOnBase(UserPurgeInput, b.UserPurgeInput),
                OverlayHelpers.OverlayOnBase(UserPurgeInputActiveLow, b.UserPurgeInputActiveLow, defaults.UserPurgeInputActiveLow)
            );
        }
    }

	public class MachineDrillControlConfigJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(MachineDrillControlConfig));
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);

            // A missing UserPurgeInput is read as null, which AppendHalEntry and GetGpioClaims
            // treat as no input.
            var drillCount = jObject.ReadProperty<int>("DrillCount", 1);
            var userPurgeInput = jObject.ReadProperty<MachineGpioConfig>("UserPurgeInput", null);
            var userPurgeInputActiveLow = jObject.ReadProperty<bool>("UserPurgeInputActiveLow", true);

            return new MachineDrillControlConfig(drillCount, userPurgeInput, userPurgeInputActiveLow);
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            if ((value as MachineDrillControlConfig) is var cfg && (cfg == null))
                return;

            writer.WriteStartObject();
            writer.WriteTypeProperty(cfg);
            writer.WriteProperty("DrillCount", cfg.DrillCount);
            writer.WriteProperty("UserPurgeInput", cfg.UserPurgeInput, serializer);
            // Written only when false. On reading, a missing value defaults to true, so both
            // values round-trip.
            if (!cfg.UserPurgeInputActiveLow.Value)
                writer.WriteProperty("UserPurgeInputActiveLow", cfg.UserPurgeInputActiveLow);
            writer.WriteEndObject();
        }
    }
}
