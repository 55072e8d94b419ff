/*
 * Holds an axis's homing settings. Each setting is an IniTitledProperty that pairs a display title
 * with an INI key such as HOME or HOME_SEARCH_VEL, and three GPIO configs cover the home signal,
 * the tandem signal and the index. AppendIniData writes the settings as INI data in a fixed order;
 * it skips some lines depending on their values and lets a caller-supplied option replace the
 * stored offset. OverlayOnBase merges this config over a base config property by property, using
 * GetDefaultConfig for the reference values. JSON goes through
 * MachineAxisHomingConfigJsonConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solsarel.Core;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineAxisHomingConfigJsonConverter))]
    public class MachineAxisHomingConfig : IIniData, IOverlayableConfig
    {
        /// <summary>
        /// This is the option key looked up in the validOpts given to AppendIniData; a match
        /// overrides the value written for HOME_OFFSET.
        /// </summary>
        public const string OPT_KEY_OFFSET = "off";

        public IniTitledProperty<double> Position { get; }
        public IniTitledProperty<double> SignalOffset { get; }
        public IniTitledProperty<double> LatchVelocity { get; }
        public IniTitledProperty<double> SearchVelocity { get; }
        public IniTitledProperty<double> FinalVelocity { get; }
        public IniTitledProperty<bool> UseIndex { get; }
        public IniTitledProperty<bool> IgnoreLimits { get; }
        public IniTitledProperty<bool> IsShared { get; }
        public IniTitledProperty<int> Sequence { get; }
        public IniTitledProperty<bool> IsVolatile { get; }

        public MachineGpioConfig SignalGpio { get; }
        public MachineGpioConfig TandemSignalGpio { get; }
        public MachineGpioConfig IndexGpio { get; }

        /// <summary>
        /// The first string of each property is its display title and the second is its INI key.
        /// Position uses its own property name as its title.
        /// </summary>
        public MachineAxisHomingConfig(double position, double signalOffset, double latchVel, double searchVel, double finalVel,
            bool useIndex, bool ignoreLimits, bool isShared, int sequence, bool isVolatile,
            MachineGpioConfig signalGpio, MachineGpioConfig tandemSignalGpio, MachineGpioConfig indexGpio)
        {
            Position = new IniTitledProperty<double>(nameof(Position), "HOME", position);
            SignalOffset = new IniTitledProperty<double>("Signal Offset", "HOME_OFFSET", signalOffset);
            LatchVelocity = new IniTitledProperty<double>("Latch Velocity", "HOME_LATCH_VEL", latchVel);
            SearchVelocity = new IniTitledProperty<double>("Search Velocity", "HOME_SEARCH_VEL", searchVel);
            FinalVelocity = new IniTitledProperty<double>("Final Velocity", "HOME_FINAL_VEL", finalVel);
            UseIndex = new IniTitledProperty<bool>("Index Pulse Present", "HOME_USE_INDEX", useIndex);
            IgnoreLimits = new IniTitledProperty<bool>("Ignore Limits", "HOME_IGNORE_LIMITS", ignoreLimits);
            IsShared = new IniTitledProperty<bool>("Shared Signal", "HOME_IS_SHARED", isShared);
            Sequence = new IniTitledProperty<int>("Sequence", "HOME_SEQUENCE", sequence);
            IsVolatile = new IniTitledProperty<bool>("Volatile", "VOLATILE_HOME", isVolatile);

            SignalGpio = signalGpio;
            TandemSignalGpio = tandemSignalGpio;
            IndexGpio = indexGpio;
        }

        /// <summary>
        /// Sequence, Position, the offset and the search and latch velocities are written first in
        /// that order. The lines after them depend on the values they hold.
        /// </summary>
        public void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> validOpts)
        {
            Sequence.AppendDefault(sb);
            Position.AppendDefault(sb);
            // When validOpts is null, the ?. yields null and the stored offset is written. Only
            // the first option matched by CompareLowerNoWhitespace is used. If its value does not
            // parse as a double under the current culture, the stored offset is written instead.
            // For example, an option off=2.5 writes 2.5 for the offset whatever SignalOffset
            // holds, and SignalOffset is not assigned.
            var offOpt = validOpts?.FirstOrDefault(x => x.Key.CompareLowerNoWhitespace(OPT_KEY_OFFSET));
            if (offOpt != null && double.TryParse(offOpt.Value, out double offOptVal))
                SignalOffset.Append(sb, offOptVal);
            else
                SignalOffset.AppendDefault(sb);

            SearchVelocity.AppendDefault(sb);
            LatchVelocity.AppendDefault(sb);

            // A FinalVelocity of zero or below produces no HOME_FINAL_VEL line at all.
            if (FinalVelocity.Value > 0)
                FinalVelocity.AppendDefault(sb);
            // HOME_USE_INDEX and HOME_IS_SHARED are written only when true, as yes/no and as 0/1
            // respectively. HOME_IGNORE_LIMITS and VOLATILE_HOME are written every time.
            if (UseIndex.Value)
                UseIndex.AppendBoolYesNo(sb);
            IgnoreLimits.AppendBoolYesNo(sb);
            if (IsShared.Value)
                IsShared.AppendBoolZeroOne(sb);
            IsVolatile.AppendBoolZeroOne(sb);
        }

        /// <summary>
        /// These are the reference values for overlaying: every number is zero, every flag is false
        /// except IsVolatile, which is true, and each GPIO config is built from (0, false, false,
        /// empty). The JSON converter's defaults differ, using Sequence -1 and IsVolatile false.
        /// </summary>
        public static MachineAxisHomingConfig GetDefaultConfig()
        {
            var defConfig = new MachineAxisHomingConfig(0, 0, 0, 0, 0, false, false, false, 0, true,
                new MachineGpioConfig(0, false, false, string.Empty), new MachineGpioConfig(0, false, false, string.Empty), new MachineGpioConfig(0, false, false, string.Empty));

            return defConfig;
        }

        /// <summary>
        /// A null base returns this same instance. Otherwise the base must be a
        /// MachineAxisHomingConfig, or the cast throws InvalidCastException. A new config is then
        /// built by passing each property of this config, the base and the defaults to
        /// OverlayHelpers. Doubles also receive MCONF_DOUBLE_SCALED_VAR, and the GPIO configs are
        /// overlaid with no defaults.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null) return this;
            var defConfig = GetDefaultConfig();

            var configAs = (MachineAxisHomingConfig) baseConfig;
            var retVal =  new MachineAxisHomingConfig(
                OverlayHelpers.OverlayOnBase(Position, configAs.Position, defConfig.Position, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(SignalOffset, configAs.SignalOffset, defConfig.SignalOffset, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(LatchVelocity, configAs.LatchVelocity, defConfig.LatchVelocity, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(SearchVelocity, configAs.SearchVelocity, defConfig.SearchVelocity, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(FinalVelocity, configAs.FinalVelocity, defConfig.FinalVelocity, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(UseIndex, configAs.UseIndex, defConfig.UseIndex),
                OverlayHelpers.OverlayOnBase(IgnoreLimits, configAs.IgnoreLimits, defConfig.IgnoreLimits),
                OverlayHelpers.OverlayOnBase(IsShared, configAs.IsShared, defConfig.IsShared),
                OverlayHelpers.OverlayOnBase(Sequence, configAs.Sequence, defConfig.Sequence),
                OverlayHelpers.OverlayOnBase(IsVolatile, configAs.IsVolatile, defConfig.IsVolatile),
                OverlayHelpers.OverlayOnBase(SignalGpio, configAs.SignalGpio),
                OverlayHelpers.OverlayOnBase(TandemSignalGpio, configAs.TandemSignalGpio),
                OverlayHelpers.OverlayOnBase(IndexGpio, configAs.IndexGpio)
            );
            return retVal;
        }
    }
}
