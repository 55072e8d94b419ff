/*
 * Holds the settings of one step generator and turns them into three outputs: INI key lines, HAL
 * setup commands and HAL net connections. AppendIniData writes the timing, scale and limit values
 * under their INI keys. AppendHalConfig then refers to those same keys, so the HAL file reads its
 * values from the INI file. The HAL instance prefix is not stored on the object. Each HAL method
 * derives it again from the stepgen provider's instance name and Index, so the HAL methods can be
 * called in any order. OverlayOnBase merges this config over a base config property by property,
 * using GetDefaultConfig as the reference for unset values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using Newtonsoft.Json;

using Solsarel.Core;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineStepgenConfigJsonConverter))]
    public class MachineStepgenConfig
        : IIniData, IOverlayableConfig
    {
        /// <summary>
        /// Used by MachineStepgenConfigJsonConverter as the fallback for missing velocity,
        /// acceleration and scale values, so an absent entry reads as 1e13 rather than 0.
        /// </summary>
        public const Double DOUBLE_MAX_VAL = 1e13;
        public const Double DOUBLE_MIN_VAL = -1e13;

        /// <summary>
        /// Plain TitledProperty rather than IniTitledProperty: the index appears only in the INI
        /// comment and in the HAL prefix, never as an INI key.
        /// </summary>
        public TitledProperty<Int32> Index { get; }

        public MachineGpioConfig DirGpio { get; }
        public IniTitledProperty<Int32> DirSetupTimeNs { get; }
        public IniTitledProperty<Int32> DirHoldTimeNs { get; }

        public MachineGpioConfig StepGpio { get; }
        public IniTitledProperty<Int32> StepSpaceTimeNs { get; }
        public IniTitledProperty<Int32> StepLengthTimeNs { get; }
        public IniTitledProperty<Double> StepScale { get; }
        public IniTitledProperty<Double> StepGenMaxVelocity { get; }
        public IniTitledProperty<Double> StepGenMaxAcceleration { get; }

        /// <summary>
        /// The parameter order (stepLength before stepSpace) differs from the property declaration
        /// order, so positional callers such as OverlayOnBase must follow this list.
        /// </summary>
        public MachineStepgenConfig(Int32 index, Double maxVel, Double maxAccel,
            MachineGpioConfig dirGpio, Int32 dirSetupTimeNs, Int32 dirHoldTimeNs,
            MachineGpioConfig stepGpio, Int32 stepLengthTimeNs, Int32 stepSpaceTimeNs,
            Double stepScale)
        {
            Index = new TitledProperty<Int32>("Index", index);

            DirGpio = dirGpio;

            StepGpio = stepGpio;

            StepGenMaxVelocity = new IniTitledProperty<Double>(
                "Max Velocity", "STEPGEN_MAXVEL", maxVel);

            StepGenMaxAcceleration = new IniTitledProperty<Double>(
                "Max Acceleration", "STEPGEN_MAXACCEL", maxAccel);

            DirSetupTimeNs = new IniTitledProperty<Int32>(
                "Dir Setup Time (ns)", "DIRSETUP", dirSetupTimeNs);

            DirHoldTimeNs = new IniTitledProperty<Int32>(
                "Dir Hold Time (ns)", "DIRHOLD", dirHoldTimeNs);

            StepLengthTimeNs = new IniTitledProperty<Int32>(
                "Step Length Time (ns)", "STEPLEN", stepLengthTimeNs);

            StepSpaceTimeNs = new IniTitledProperty<Int32>(
                "Step Space Time (ns)", "STEPSPACE", stepSpaceTimeNs);

            StepScale = new IniTitledProperty<Double>(
                "Step Scale (step/unit)", "STEP_SCALE", stepScale);
        }

        /// <summary>
        /// Writes a comment line and the key lines only, with no section header. AppendHalConfig
        /// refers to these keys as [iniSection]KEY, so both methods must be used with the same
        /// section. Doubles go through AppendDouble, while the integer nanosecond timings use
        /// AppendDefault.
        /// </summary>
        public void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendIniComment($"Stepgen {Index.Value} Configuration");

            StepGenMaxVelocity.AppendDouble(sb);
            StepGenMaxAcceleration.AppendDouble(sb);

            DirSetupTimeNs.AppendDefault(sb);

            DirHoldTimeNs.AppendDefault(sb);

            StepLengthTimeNs.AppendDefault(sb);

            StepSpaceTimeNs.AppendDefault(sb);

            StepScale.AppendDouble(sb);
        }

        /// <summary>
        /// Example: a hostprefix of "board" with Index 3 gives "board.stepgen.03". The "D2" format
        /// pads only to two digits, so Index 12 gives "12" and Index 123 gives "123".
        /// </summary>
        public String GetHalPrefix(String hostprefix)
        {
            return FormattableString.Invariant($"{hostprefix}.stepgen.{Index.Value.ToString("D2")}");
        }

        /// <summary>
        /// The prefix comes from the provider's instance name for this stepgen. The step and
        /// direction GPIO lines are written first, then the stepgen parameters. The two setp lines
        /// with the literal 0 are fixed. Every other setp value is an INI reference built from the
        /// section name and the property's Key, for example "[AXIS_X]STEP_SCALE" if iniSection were
        /// "AXIS_X".
        /// </summary>
        public void AppendHalConfig(StringBuilder sb, String iniSection,
            MachineConfigCommonComponents commonComponents)
        {
            var myPrefix = GetHalPrefix(commonComponents.StepgenProvider
                .GetInstanceName(this));

            var stepGpioInstance = commonComponents.GetGpioInstance(StepGpio);
            var dirGpioInstance = commonComponents.GetGpioInstance(DirGpio);

            StepGpio.AppendStepgenHalConfig(sb, stepGpioInstance);
            DirGpio.AppendStepgenHalConfig(sb, dirGpioInstance);

            sb.AppendUnixLine($"setp {myPrefix}.control-type 0");
            sb.AppendUnixLine($"setp {myPrefix}.step_type 0");

            sb.AppendUnixLine(FormattableString.Invariant($"setp {myPrefix}.position-scale [{iniSection}]{StepScale.Key}"));

            sb.AppendUnixLine(FormattableString.Invariant($"setp {myPrefix}.steplen [{iniSection}]{StepLengthTimeNs.Key}"));
            sb.AppendUnixLine(FormattableString.Invariant($"setp {myPrefix}.stepspace [{iniSection}]{StepSpaceTimeNs.Key}"));

            sb.AppendUnixLine(FormattableString.Invariant($"setp {myPrefix}.dirsetup [{iniSection}]{DirSetupTimeNs.Key}"));
            sb.AppendUnixLine(FormattableString.Invariant($"setp {myPrefix}.dirhold [{iniSection}]{DirHoldTimeNs.Key}"));

            sb.AppendUnixLine(FormattableString.Invariant($"setp {myPrefix}.maxaccel [{iniSection}]{StepGenMaxAcceleration.Key}"));
            sb.AppendUnixLine(FormattableString.Invariant($"setp {myPrefix}.maxvel [{iniSection}]{StepGenMaxVelocity.Key}"));
        }

        /// <summary>
        /// Connects this stepgen's enable pin to the named net. The prefix is computed here again,
        /// so this does not depend on AppendHalConfig having run.
        /// </summary>
        public void AppendHalEnableConnection(StringBuilder sb,
            MachineConfigCommonComponents commonComponents, String enableNet)
        {
            var myPrefix = GetHalPrefix(commonComponents.StepgenProvider
                .GetInstanceName(this));

            sb.AppendHalNetConnection(enableNet, $"{myPrefix}.enable");
        }

        /// <summary>
        /// Connects this stepgen's position-cmd pin to the named net, deriving the prefix the same
        /// way as AppendHalConfig.
        /// </summary>
        public void AppendHalPosCmdConnection(StringBuilder sb,
            MachineConfigCommonComponents commonComponents, String poscmdNet)
        {
            var myPrefix = GetHalPrefix(commonComponents.StepgenProvider
                .GetInstanceName(this));

            sb.AppendHalNetConnection(poscmdNet, $"{myPrefix}.position-cmd");
        }

        /// <summary>
        /// All numeric values are zero, and both GPIOs use identical placeholder settings.
        /// OverlayOnBase uses this object as the default reference for every scalar property.
        /// </summary>
        public static MachineStepgenConfig GetDefaultConfig()
        {
            return new MachineStepgenConfig(
                0, 0.0, 0.0, 
                new MachineGpioConfig(0, true, false, String.Empty), 
                0, 0, 
                new MachineGpioConfig(0, true, false, String.Empty), 
                0, 0, 
                0.0);
        }

        /// <summary>
        /// With a null base, this same instance is returned, not a copy. A base of another type
        /// makes the cast throw InvalidCastException. Each scalar property is resolved by
        /// OverlayHelpers from this object, the base and the default. The three doubles also pass
        /// MCONF_DOUBLE_SCALED_VAR. The GPIOs are overlaid without a default. The arguments follow
        /// the constructor's parameter order.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null) { return this; }

            var defCfg = GetDefaultConfig();
            var baseCfg = (MachineStepgenConfig)baseConfig;

            return new MachineStepgenConfig(
                OverlayHelpers.OverlayOnBase(Index, baseCfg.Index, defCfg.Index),
                OverlayHelpers.OverlayOnBase(StepGenMaxVelocity, 
                    baseCfg.StepGenMaxVelocity, 
                    defCfg.StepGenMaxVelocity,
                    MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(StepGenMaxAcceleration, 
                    baseCfg.StepGenMaxAcceleration, 
                    defCfg.StepGenMaxAcceleration,
                    MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(DirGpio, baseCfg.DirGpio),
                OverlayHelpers.OverlayOnBase(DirSetupTimeNs, 
                    baseCfg.DirSetupTimeNs, 
                    defCfg.DirSetupTimeNs),
                OverlayHelpers.OverlayOnBase(DirHoldTimeNs, 
                    baseCfg.DirHoldTimeNs,
                    defCfg.DirHoldTimeNs),
                OverlayHelpers.OverlayOnBase(StepGpio, baseCfg.StepGpio),
                OverlayHelpers.OverlayOnBase(StepLengthTimeNs,
                    baseCfg.StepLengthTimeNs,
                    defCfg.StepLengthTimeNs),
                OverlayHelpers.OverlayOnBase(StepSpaceTimeNs,
                    baseCfg.StepSpaceTimeNs,
                    defCfg.StepSpaceTimeNs),
                OverlayHelpers.OverlayOnBase(StepScale,
                    baseCfg.StepScale,
                    defCfg.StepScale,
                    MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR));
        }
    }
}
