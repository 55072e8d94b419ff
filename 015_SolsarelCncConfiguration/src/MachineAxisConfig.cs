/*
 * Describes one machine axis and turns it into an INI section, HAL wiring, flash-editable keys and
 * a merged overlay config. A config is built once through the long positional constructor, either
 * directly, from GetDefaultConfig, from CreatePlaceholder, or by OverlayOnBase combining an
 * overlay with a base. Output then runs through AppendIniData and AppendHalEntry, which both read
 * per-run option pairs keyed by the coordinate letter to decide whether the axis is disabled,
 * simulated or part of a twin gantry. AppendIniData also stores the disable decision in a private
 * field that AxisIsFaked reads afterwards, so AxisIsFaked depends on the last INI pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// The concrete axis config class. Has all the Properties required
    /// to configure an axis
    /// </summary>
    [JsonConverter(typeof(MachineAxisConfigJsonConverter))]
    public class MachineAxisConfig : IniSection, IHalEntry, IOverlayableConfig, IEthercatSlaveConfigParent, IComponentOverlayIdentity, IAllowMultipleInstances, IKeyedConfig, IMachineComponentConfig, IFlashConfigurableKeys
    {
        /// <summary>
        /// Option-key prefix that is joined to the coordinate, so axis "X" is disabled by an option
        /// named "axdis_X"; IsFakeAxis matches it through CompareLowerNoWhitespace.
        /// </summary>
        public const string OPT_KEY_DISABLE = "axdis_";
        /// <summary>
        /// Suffix placed after the coordinate for the home offset key, giving "Xoff" for axis X;
        /// the same key is offered for flash editing and read back in AppendIniData.
        /// </summary>
        public const string OPT_KEY_SUFFIX_OFFSET = "off";
        /// <summary>
        /// Option key whose value, compared against "true", makes AppendHalEntry skip the fault
        /// GPIO wiring.
        /// </summary>
        public const string OPT_KEY_ISSIM = "sim";
        /// <summary>
        /// Prefix joined to the coordinate, e.g. "gantry_off_Y"; the axis counts as a twin gantry
        /// when this option holds any value that parses as a double.
        /// </summary>
        public const string OPT_KEY_TWIN_GANTRY_OFFSET = "gantry_off_";

        /// <summary>
        /// Sentinel for "no max limit": a MaxLimit equal to it within LIMIT_SCALED_VARIANCE is left
        /// out of the INI output, and defaults and placeholders start at it.
        /// </summary>
        public const double DOUBLE_MAX_VAL = 10000000000000L;
        /// <summary>
        /// Sentinel for "no min limit", handled the same way as DOUBLE_MAX_VAL for MinLimit.
        /// </summary>
        public const double DOUBLE_MIN_VAL = -10000000000000L;

        /// <summary>
        /// Tolerance passed to IsEqual when the soft limits are tested against the two sentinels.
        /// </summary>
        public static readonly double LIMIT_SCALED_VARIANCE = Math.Pow(10, 6);

        public string ComponentConfigTitle { get { return "Axis"; } }
        public int ComponentOutputPriority { get { return 900; } }
        public IniTitledProperty<string> AxisType { get; }
        public TitledProperty<int> Index { get; }
        public TitledProperty<string> Coordinate { get; }
        public TitledProperty<string> Key { get; }
        public MachineGpioConfig EnableGpio { get; }
        public MachineGpioConfig FaultGpio { get; }
        public MachineGpioConfig PositiveLimitGpio { get; }
        public MachineGpioConfig NegativeLimitGpio { get; }

        public IniTitledProperty<double> FollowingError { get; }
        public IniTitledProperty<double> MinFollowingError { get; }
        public TitledProperty<bool> AllowMaxLimitOverride { get; }
        public IniTitledProperty<double> MaxLimit { get; }
        public TitledProperty<bool> AllowMinLimitOverride { get; }
        public IniTitledProperty<double> MinLimit { get; }
        public TitledProperty<bool> AllowTrajParamOverride { get; }
        public IniTitledProperty<double> MaxVelocity { get; }
        public IniTitledProperty<double> MaxAcceleration { get; }
        public IniTitledProperty<double> MaxJerk { get; }
        public TitledProperty<string> JogRequiredHomeAxes { get; }
        public TitledProperty<bool> FakeAxis { get; }
        public MachineAxisHomingConfig HomingConfig { get; }

        /// <summary>
        /// Set only by AppendIniData from the disable option, and OR-ed into AxisIsFaked; it stays
        /// false until that method has run.
        /// </summary>
        private bool fakeOverride_ = false;
        /// <summary>
        /// Set only through the object initializer in CreatePlaceholder; every other construction
        /// path, including OverlayOnBase, leaves it false.
        /// </summary>
        private bool isPlaceholder_ = false;

        public MachineStepgenConfig StepgenConfig { get; }
        public MachineGpioConfig TandemEnableGpio { get; }
        public MachineStepgenConfig TandemStepgenConfig { get; }
        public MachineEthercatAxisConfig EthercatAxisConfig { get; }
        public MachineAxisInertiaTableConfig InertiaTable { get; }
        public TitledProperty<bool> InvertedAxis { get; }
        public TitledProperty<AxisRenderRole> RenderRole { get; }

        /// <summary>
        /// Collected indication whether the axis should be faking simulation - merged
        /// from the explicit property and all relevant config options.
        /// </summary>
        public bool AxisIsFaked => fakeOverride_ || FakeAxis.Value;

        public bool IsPlaceholder => isPlaceholder_;

        public UnitDetailType UnitType
        {
            get
            {
                // Joints 3, 4 and 5 count as angular and all others as linear, so Index 3 gives
                // Angular while Index 2 or 6 gives Linear; AxisType plays no part in this.
                if (Index.Value > 2 && Index.Value < 6)
                {
                    return UnitDetailType.Angular;
                }

                return UnitDetailType.Linear;
            }
        }

        /// <summary>
        /// Arguments are positional and OverlayOnBase passes them in this same order, so adding or
        /// reordering a parameter must be mirrored there.
        /// </summary>
        public MachineAxisConfig(int index, string coordinate, string axisType, double followingError, double minFollowingError,
            double minLimit, double maxLimit,
            bool allowMinOverride, bool allowMaxOverride,
            double maxVel, double maxAccel, double maxJerk,
            bool allowTrajParamOverride,
            string jogAxes,
            bool fakeAxis, bool invertedAxis,
            MachineAxisHomingConfig homingConfig,
            MachineGpioConfig enableGpio, MachineGpioConfig faultGpio, MachineGpioConfig positiveLimitGpio, MachineGpioConfig negativeLimitGpio,
            MachineStepgenConfig stepgenConfig, MachineGpioConfig tandemEnableGpio, MachineStepgenConfig tandemStepgenConfig,
            MachineEthercatAxisConfig ethercatAxisConfig, MachineAxisInertiaTableConfig inertiaTable,
            string key = "", AxisRenderRole renderRole = AxisRenderRole.None)
        {
            // The section title follows the index, so index 2 gives "AXIS_2"; AppendHalEntry
            // reuses it for its comment header and hands it to the stepgens.
            IniSectionTitle = $"AXIS_{index}";
            Index = new TitledProperty<int>("Index", index);
            Coordinate = new TitledProperty<string>("Coordinate", coordinate);
            Key = new TitledProperty<string>("Key", key);
            AxisType = new IniTitledProperty<string>("Type", "TYPE", axisType);
            FollowingError = new IniTitledProperty<double>("Following Error", "FERROR", followingError);
            MinFollowingError = new IniTitledProperty<double>("Min Following Error", "MIN_FERROR", minFollowingError);
            AllowMinLimitOverride = new TitledProperty<bool>("Allow Min Limit Override", allowMinOverride);
            MinLimit = new IniTitledProperty<double>("Min Soft Limit", "MIN_LIMIT", minLimit);
            AllowMaxLimitOverride = new TitledProperty<bool>("Allow Max Limit Override", allowMaxOverride);
            MaxLimit = new IniTitledProperty<double>("Max Soft Limit", "MAX_LIMIT", maxLimit);
            MaxVelocity = new IniTitledProperty<double>("Max Velocity", "MAX_VELOCITY", maxVel);
            MaxAcceleration = new IniTitledProperty<double>("Max Acceleration", "MAX_ACCELERATION", maxAccel);
            MaxJerk = new IniTitledProperty<double>("Max Jerk", "MAX_JERK", maxJerk);
            AllowTrajParamOverride = new TitledProperty<bool>("Allow Trajectory Parameter Override", allowTrajParamOverride);
            JogRequiredHomeAxes = new TitledProperty<string>("Jog Required Home Axes", jogAxes);
            FakeAxis = new TitledProperty<bool>("Fake Axis", fakeAxis);
            InvertedAxis = new TitledProperty<bool>("Inverted Axis", invertedAxis);
            RenderRole = new TitledProperty<AxisRenderRole>("Render Role", renderRole);
            HomingConfig = homingConfig;
            EnableGpio = enableGpio;
            FaultGpio = faultGpio;
            PositiveLimitGpio = positiveLimitGpio;
            NegativeLimitGpio = negativeLimitGpio;
            StepgenConfig = stepgenConfig;
            TandemEnableGpio = tandemEnableGpio;
            TandemStepgenConfig = tandemStepgenConfig;
            EthercatAxisConfig = ethercatAxisConfig;
            // The EtherCAT config is changed in place: it gets the file name "A" plus the index
            // and a back-reference to this axis. AppendHalEntry builds its instance name with the
            // same ".A{index}" suffix, so the two must stay in step.
            if (ethercatAxisConfig != null)
            {
                ethercatAxisConfig.EthercatFileName = $"A{this.Index.Value}";
                ethercatAxisConfig.Parent = this;
            }
            InertiaTable = inertiaTable;
        }

        public string FlashConfigGroup
        {
            // Groups flash keys by axis letter, e.g. "X Axis".
            get { return $"{Coordinate.Value} Axis"; }
        }

        /// <summary>
        /// Yields exactly one key, the home offset, named coordinate plus "off" (e.g. "Xoff"). Its
        /// current value is the homing signal offset written with invariant culture, or "0" when
        /// there is no homing config.
        /// </summary>
        public IEnumerable<FlashConfigurableKey> GetFlashConfigurableKeys()
        {
            string key = $"{Coordinate.Value}{OPT_KEY_SUFFIX_OFFSET}";
            //A generic title that's more human readable.
            string titleWithUnits = "Home Offset";
            yield return new FlashConfigurableKey(key, titleWithUnits, FlashKeyType.Double, (HomingConfig?.SignalOffset.Value ?? 0).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// All this needs to use the same helper otherwise it won't look the same.
        /// Calling of this helper was moved to the <see cref="MachineAxisConfigJsonConverter"/>
        /// for per-instance output control. This is better but something had to give.
        /// </summary>
        public override void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // The base call must come first so the section header and indentation precede the axis
            // values.
            base.AppendIniData(sb, opts);//Call the base implementation, it indents the axis correctly for scripting.
            AxisType.AppendDefault(sb);
            // Remembers the disable decision so AxisIsFaked matches what was written; a disabled
            // axis emits only its TYPE line.
            fakeOverride_ = IsFakeAxis(opts);

            if (IsFakeAxis(opts))
            {
                return;
            }

            this.FollowingError.AppendDouble(sb);
            this.MinFollowingError.AppendDouble(sb);
            // Limits at the sentinels are omitted, so a default axis with min −1e13 and max 1e13
            // writes neither MIN_LIMIT nor MAX_LIMIT, while a limit of e.g. 500 is written.
            if (!MinLimit.Value.IsEqual(DOUBLE_MIN_VAL, LIMIT_SCALED_VARIANCE))
            {
                this.MinLimit.AppendDouble(sb);
            }

            if (!MaxLimit.Value.IsEqual(DOUBLE_MAX_VAL, LIMIT_SCALED_VARIANCE))
            {
                this.MaxLimit.AppendDouble(sb);
            }
            this.MaxVelocity.AppendDouble(sb);
            this.MaxAcceleration.AppendDouble(sb);
            this.MaxJerk.AppendDouble(sb);


            var hopts = new List<ConfigKvp>();

            // The offset option is looked up under its per-axis name (e.g. "Xoff") and passed to
            // the homing config re-keyed as plain "off". The homing section is written even when
            // no such option exists, in which case it gets an empty list.
            ConfigKvp offOpt = opts?.FirstOrDefault(x => x.Key.CompareLowerNoWhitespace(Coordinate.Value + OPT_KEY_SUFFIX_OFFSET));
            if (offOpt != null)
            {
                hopts.Add(new ConfigKvp(OPT_KEY_SUFFIX_OFFSET, offOpt.Value));
            }


            //Signal is always appended, instance mixture is hacky, but hal comps are limited...
            HomingConfig.AppendIniData(sb, hopts);

            if (StepgenConfig != null)
            {
                // The stepgen section gets no options, so it is unaffected by the per-axis option
                // pairs.
                StepgenConfig.AppendIniData(sb, null);
            }
        }

        /// <summary>
        /// Writes this axis's HAL signals by creating nets named after the lowercased coordinate,
        /// e.g. "x-en", and tying them to pins of "axis.{Index}". The "New" helper creates a net,
        /// while AppendHalNetConnection and the stepgen/EtherCAT helpers attach further pins to
        /// nets, so each net's creating call comes earlier in the sequence, e.g. "x-en" is created
        /// before the stepgen, tandem and EtherCAT enables join it.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            var axLetter = Coordinate.Value.ToLowerInvariant();
            var axName = $"axis.{Index.Value}";

            IniExtensions.AppendIniComment(sb, this.IniSectionTitle + " - " + Coordinate.Value);


            // A disabled axis produces only its header and a "Placeholder" comment, with no nets
            // at all.
            if (IsFakeAxis(opts))
            {
                IniExtensions.AppendIniComment(sb, "Placeholder");
                return;
            }

            bool isSim = false;
            ConfigKvp simOpt = opts?.FirstOrDefault(x => x.Key.CompareLowerNoWhitespace(OPT_KEY_ISSIM));
            if (simOpt != null)
            {
                // Only a value matching "true" enables simulation; a missing or other value leaves
                // isSim false.
                isSim = simOpt.Value.CompareLowerNoWhitespace("true");
            }

            bool isTwinGantry = IsTwinGantry(opts);

            if (EnableGpio != null)
            {
                var gpioinstance = commonComponents.GetGpioInstance(EnableGpio);
                EnableGpio.AppendHalConfig(sb, gpioinstance);
                if (gpioinstance != null)
                {
                    HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-en", $"{axName}.amp-enable-out", EnableGpio.GetHalGpioTag(gpioinstance));
                }
            }
            else
            {
                // Without an enable GPIO the "x-en" net is still created from amp-enable-out, so
                // later enable connections have a net to join.
                HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-en", $"{axName}.amp-enable-out", null);
            }

            // In simulation the fault GPIO is ignored even when configured, and the fault net is
            // created with amp-fault-in only, the same as when no fault GPIO exists.
            if (FaultGpio != null && !isSim)
            {
                var gpioinstance = commonComponents.GetGpioInstance(FaultGpio);
                FaultGpio.AppendHalConfig(sb, gpioinstance);
                if (gpioinstance != null)
                {
                    HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-flt", FaultGpio.GetHalGpioTag(gpioinstance), $"{axName}.amp-fault-in");
                }
            }
            else
            {
                HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-flt", $"{axName}.amp-fault-in", null);
            }

            // Limit switches get nets only when a GPIO is configured and resolves to an instance;
            // unlike enable and fault there is no fallback net.
            if (PositiveLimitGpio != null)
            {
                var gpioinstance = commonComponents.GetGpioInstance(PositiveLimitGpio);
                PositiveLimitGpio.AppendHalConfig(sb, gpioinstance);
                if (gpioinstance != null)
                {
                    HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-pos-lim", PositiveLimitGpio.GetHalGpioTag(gpioinstance), $"{axName}.pos-lim-sw-in");
                }
            }

            if (NegativeLimitGpio != null)
            {
                var gpioinstance = commonComponents.GetGpioInstance(NegativeLimitGpio);
                NegativeLimitGpio.AppendHalConfig(sb, gpioinstance);
                if (gpioinstance != null)
                {
                    HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-neg-lim", NegativeLimitGpio.GetHalGpioTag(gpioinstance), $"{axName}.neg-lim-sw-in");
                }
            }

            if (HomingConfig?.SignalGpio != null)
            {
                var gpioinstance = commonComponents.GetGpioInstance(HomingConfig.SignalGpio);
                HomingConfig.SignalGpio.AppendHalConfig(sb, gpioinstance);
                if (gpioinstance != null)
                {
                    // In a twin gantry the main switch drives "x-main-home" and, if the tandem
                    // switch resolves, the second switch drives "x-sec-home"; otherwise the switch
                    // drives "x-home" directly.
                    if (isTwinGantry)
                    {
                        HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-main-home", HomingConfig.SignalGpio.GetHalGpioTag(gpioinstance), null);
                    }
                    else
                    {
                        HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-home", HomingConfig.SignalGpio.GetHalGpioTag(gpioinstance), null);
                    }
                }
                // Joined with AppendHalNetConnection rather than created, and done whenever a home
                // GPIO is configured, even when its instance did not resolve.
                HalHelpers.AppendHalNetConnection(sb, $"{axLetter}-home", $"{axName}.home-sw-in");
                
                // Create an hal_gui_comp on the fly that looks at the gpio signals to display the axis' home switch on the interface
                commonComponents.HalGuiCompProvider?.AppendRuntimeComponent(new MachineHalGuiCompConfig($"{axLetter}-axis-status", new MachineHalGuiPinConfig("home-switch", $"{axLetter}-home", "bit")));
            }

            if (HomingConfig?.TandemSignalGpio != null)
            {
                var gpioinstance = commonComponents.GetGpioInstance(HomingConfig.TandemSignalGpio);
                // Unlike the other GPIOs, the tandem home GPIO's HAL config is appended only when
                // both the gantry option is set and the instance resolves.
                if (isTwinGantry && gpioinstance != null)
                {
                    HomingConfig.TandemSignalGpio.AppendHalConfig(sb, gpioinstance);
                    HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-sec-home", HomingConfig.TandemSignalGpio.GetHalGpioTag(gpioinstance), null);
                }
            }

            // The index-enable net is created only when the homing config exists and UseIndex is
            // true; the EtherCAT block later attaches its index pin to it.
            if (HomingConfig?.UseIndex.Value ?? false)
            {
                HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-index-en", $"{axName}.index-enable", null);
            }

            // Use the motion position signal for the z axis when a torch height interface is present,
            // or the simple single position signal for all else
            if (commonComponents.OptionalTorchInterface != null && Coordinate.Value.CompareLowerNoWhitespace("z"))
            {
                // For Z with a torch interface the motor command goes onto "z-motion-pos-cmd",
                // leaving "z-pos-cmd" for the torch path; every other axis, and Z without a torch,
                // uses "x-pos-cmd" style names.
                HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-motion-pos-cmd", $"{axName}.motor-pos-cmd");
            }
            else
            {
                HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-pos-cmd", $"{axName}.motor-pos-cmd");
            }

            HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-joint-vel-cmd", $"{axName}.joint-vel-cmd");
            HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-joint-pos-cmd", $"{axName}.joint-pos-cmd");
            HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-homed", $"{axName}.homed");
            HalHelpers.AppendHalNewNetConnection(sb, $"{axLetter}-homing", $"{axName}.homing");

            if (StepgenConfig != null)
            {
                // The stepgen reads the enable net and a command net: "x-main-pos-cmd" in a twin
                // gantry, otherwise "x-pos-cmd".
                StepgenConfig.AppendHalConfig(sb, IniSectionTitle, commonComponents);
                StepgenConfig.AppendHalEnableConnection(sb, commonComponents, $"{axLetter}-en");
                if (isTwinGantry)
                {
                    StepgenConfig.AppendHalPosCmdConnection(sb, commonComponents, $"{axLetter}-main-pos-cmd");
                }
                else
                {
                    StepgenConfig.AppendHalPosCmdConnection(sb, commonComponents, $"{axLetter}-pos-cmd");
                }

                // Stepgen feedback is the command net itself, so for axis X without a torch,
                // axis.0.motor-pos-fb reads "x-pos-cmd"; Z with a torch interface gets no feedback
                // here.
                if (!Coordinate.Value.CompareLowerNoWhitespace("z") || commonComponents.OptionalTorchInterface == null)
                    HalHelpers.AppendHalNetConnection(sb, $"{axLetter}-pos-cmd", $"{axName}.motor-pos-fb");
            }

            if (TandemEnableGpio != null)
            {
                var gpioinstance = commonComponents.GetGpioInstance(TandemEnableGpio);
                TandemEnableGpio.AppendHalConfig(sb, gpioinstance);
                if (gpioinstance != null)
                {
                    // The tandem enable GPIO follows the same "x-en" net as the main drive.
                    HalHelpers.AppendHalNetConnection(sb, $"{axLetter}-en", TandemEnableGpio.GetHalGpioTag(gpioinstance));
                }
            }

            if (TandemStepgenConfig != null)
            {
                // The tandem stepgen shares the enable net and reads "x-sec-pos-cmd" in a twin
                // gantry, or the same "x-pos-cmd" as the main stepgen otherwise.
                TandemStepgenConfig.AppendHalConfig(sb, IniSectionTitle, commonComponents);
                TandemStepgenConfig.AppendHalEnableConnection(sb, commonComponents, $"{axLetter}-en");
                if (isTwinGantry)
                {
                    TandemStepgenConfig.AppendHalPosCmdConnection(sb, commonComponents, $"{axLetter}-sec-pos-cmd");
                }
                else
                {
                    TandemStepgenConfig.AppendHalPosCmdConnection(sb, commonComponents, $"{axLetter}-pos-cmd");
                }
            }

            if (EthercatAxisConfig != null)
            {
                // Builds the instance from the provider's name plus ".A{Index}", e.g. ".A2" for
                // index 2, matching the file name set in the constructor.
                var ethInstance = $"{commonComponents.EthercatProvider.GetInstanceName(EthercatAxisConfig)}.A{this.Index.Value}";
                EthercatAxisConfig.AppendHalConfig(sb, ethInstance);
                EthercatAxisConfig.AppendHalEnableConnection(sb, ethInstance, $"{axLetter}-en");
                EthercatAxisConfig.AppendHalFaultConnection(sb, ethInstance, $"{axLetter}-flt");
                EthercatAxisConfig.AppendHalPosCmdConnection(sb, ethInstance, $"{axLetter}-pos-cmd");
                EthercatAxisConfig.AppendHalPosFeedbackConnection(sb, ethInstance, $"{axLetter}-pos-fb");
                EthercatAxisConfig.AppendHalIndexConnection(sb, ethInstance, $"{axLetter}-index-en");
                if (commonComponents.HalGuiCompProvider != null)
                {
                    EthercatAxisConfig.AppendHalGuiComps(sb, ethInstance, axLetter, commonComponents.HalGuiCompProvider);
                }

                // EtherCAT axes take real feedback from "x-pos-fb" rather than looping the command
                // back, again skipped for Z with a torch interface.
                if (!Coordinate.Value.CompareLowerNoWhitespace("z") || commonComponents.OptionalTorchInterface == null)
                    HalHelpers.AppendHalNetConnection(sb, $"{axLetter}-pos-fb", $"{axName}.motor-pos-fb");
            }
        }

        /// <summary>
        /// The explicit FakeAxis property, OR-ed with an "axdis_" plus coordinate option parsed as
        /// a bool. The option can only switch faking on: FakeAxis false with "True" gives true,
        /// FakeAxis true with "false" stays true, and an unparseable value or null options change
        /// nothing.
        /// </summary>
        private bool IsFakeAxis(IEnumerable<ConfigKvp> opts)
        {
            bool fake = FakeAxis.Value;
            ConfigKvp fakeOpt = opts?.FirstOrDefault(x => x.Key.CompareLowerNoWhitespace(OPT_KEY_DISABLE + Coordinate.Value));
            if (fakeOpt != null)
            {
                if (bool.TryParse(fakeOpt.Value.ToLowerInvariant(), out bool optVal))
                {
                    fake |= optVal;
                }
            }

            return fake;
        }

        /// <summary>
        /// Only presence and parseability matter, the parsed offset is discarded: "gantry_off_Y" =
        /// "12.5" gives true, "abc", a missing key or null options give false.
        /// </summary>
        private bool IsTwinGantry(IEnumerable<ConfigKvp> opts)
        {
            ConfigKvp offOpt = opts?.FirstOrDefault(x => x.Key.CompareLowerNoWhitespace(OPT_KEY_TWIN_GANTRY_OFFSET + Coordinate.Value));
            if (offOpt != null)
            {
                if (double.TryParse(offOpt.Value.ToLowerInvariant(), out double optVal))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<object> GetOverlayIdentity()
        {
            // Overlays are matched by type and coordinate letter, so an overlay for "X" meets the
            // base axis "X" whatever its index.
            return new object[] { typeof(MachineAxisConfig), Coordinate.Value };
        }

        public static MachineAxisConfig GetDefaultConfig()
        {
            // Index 0, coordinate "X", sentinel limits and zero dynamics; it carries default
            // enable and fault GPIOs and a default EtherCAT config, which the constructor names
            // "A0" and parents to this new object.
            return new MachineAxisConfig(0, "X", "Linear",
                0, 0, DOUBLE_MIN_VAL, DOUBLE_MAX_VAL,
                false, false,
                0, 0, 0,
                false, string.Empty, false, false,
                MachineAxisHomingConfig.GetDefaultConfig(),
                new MachineGpioConfig(0, true, false, string.Empty),
                new MachineGpioConfig(0, false, false, string.Empty),
                null,
                null,
                null,
                null,
                null,
                MachineEthercatAxisConfig.GetDefaultConfig(),
                null);
        }

        public static MachineAxisConfig CreatePlaceholder(int joint)
        {
            // Coordinate and linear/angular type come from the trivkins joint map, with an empty
            // coordinate when the map has none. FakeAxis is true, so INI and HAL output reduce to
            // the type line and a "Placeholder" comment, and no GPIO, stepgen or EtherCAT parts
            // are attached.
            return new MachineAxisConfig(joint, TrivkinsAxisMap.CoordinateForJoint(joint) ?? string.Empty,
                TrivkinsAxisMap.JointIsAngular(joint) ? "Angular" : "Linear",
                0, 0, DOUBLE_MIN_VAL, DOUBLE_MAX_VAL,
                false, false,
                0, 0, 0,
                false, string.Empty, true, false,
                MachineAxisHomingConfig.GetDefaultConfig(),
                null,
                null,
                null,
                null,
                null,
                null,
                null, null, null, "", AxisRenderRole.None) { isPlaceholder_ = true };
        }


        public object OverlayOnBase(object baseConfig)
        {
            // With no base, this overlay is returned as it stands, without merging against
            // defaults.
            if (baseConfig == null)
            {
                return this;
            }

            // A fresh default each call supplies the default values for the titled properties;
            // child configs are overlaid without defaults.
            var def = GetDefaultConfig();

            // A base of any other type makes this cast throw InvalidCastException. The result is a
            // new object built through the constructor, so its EtherCAT config is renamed and
            // re-parented to it, and both private flags start false, not copied from either side.
            var cfg = (MachineAxisConfig)baseConfig;
            return new MachineAxisConfig(OverlayHelpers.OverlayOnBase(Index, cfg.Index, def.Index),
                OverlayHelpers.OverlayOnBase(Coordinate, cfg.Coordinate, def.Coordinate),
                OverlayHelpers.OverlayOnBase(AxisType, cfg.AxisType, def.AxisType),
                OverlayHelpers.OverlayOnBase(FollowingError, cfg.FollowingError, def.FollowingError, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MinFollowingError, cfg.MinFollowingError, def.MinFollowingError, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MinLimit, cfg.MinLimit, def.MinLimit, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MaxLimit, cfg.MaxLimit, def.MaxLimit, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(AllowMinLimitOverride, cfg.AllowMinLimitOverride, def.AllowMinLimitOverride),
                OverlayHelpers.OverlayOnBase(AllowMaxLimitOverride, cfg.AllowMaxLimitOverride, def.AllowMaxLimitOverride),
                OverlayHelpers.OverlayOnBase(MaxVelocity, cfg.MaxVelocity, def.MaxVelocity, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MaxAcceleration, cfg.MaxAcceleration, def.MaxAcceleration, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MaxJerk, cfg.MaxJerk, def.MaxJerk, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(AllowTrajParamOverride, cfg.AllowTrajParamOverride, def.AllowTrajParamOverride),
                OverlayHelpers.OverlayOnBase(JogRequiredHomeAxes, cfg.JogRequiredHomeAxes, def.JogRequiredHomeAxes),
                OverlayHelpers.OverlayOnBase(FakeAxis, cfg.FakeAxis, def.FakeAxis),
                OverlayHelpers.OverlayOnBase(InvertedAxis, cfg.InvertedAxis, def.InvertedAxis),
                OverlayHelpers.OverlayOnBase(HomingConfig, cfg.HomingConfig),
                OverlayHelpers.OverlayOnBase(EnableGpio, cfg.EnableGpio),
                OverlayHelpers.OverlayOnBase(FaultGpio, cfg.FaultGpio),
                OverlayHelpers.OverlayOnBase(PositiveLimitGpio, cfg.PositiveLimitGpio),
                OverlayHelpers.OverlayOnBase(NegativeLimitGpio, cfg.NegativeLimitGpio),
                OverlayHelpers.OverlayOnBase(StepgenConfig, cfg.StepgenConfig),
                OverlayHelpers.OverlayOnBase(TandemEnableGpio, cfg.TandemEnableGpio),
                OverlayHelpers.OverlayOnBase(TandemStepgenConfig, cfg.TandemStepgenConfig),
                OverlayHelpers.OverlayOnBase(EthercatAxisConfig, cfg.EthercatAxisConfig),
                OverlayHelpers.OverlayOnBase(InertiaTable, cfg.InertiaTable),
                OverlayHelpers.OverlayOnBase(Key, cfg.Key, def.Key),
                OverlayHelpers.OverlayOnBase(RenderRole, cfg.RenderRole, def.RenderRole));
        }

        /// <summary>
        /// Returns a new list holding the EtherCAT axis config when present, otherwise an empty
        /// list.
        /// </summary>
        public IEnumerable<IEthercatSlaveConfig> GetChildEthercatSlaveConfigs()
        {
            List<IEthercatSlaveConfig> res = new List<IEthercatSlaveConfig>();
            if (EthercatAxisConfig != null)
            {
                res.Add(EthercatAxisConfig);
            }

            return res;
        }
    }
}
