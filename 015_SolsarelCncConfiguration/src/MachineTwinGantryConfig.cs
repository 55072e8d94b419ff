/*
 * Describes one HAL "twingantry" module instance bound to a single coordinate letter. The module
 * is active only when the options passed in contain a key matching "gantry_off_" plus the
 * coordinate with a numeric value. When it is active, AppendHalModuleInstantiate emits the newinst
 * line and AppendHalEntry emits the net connections and static pin settings, including that value
 * as the secondary home offset. With no such option, both methods append nothing. The constructor
 * fills in the module's two servo-thread functions, while Depends is left empty.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// The attribute routes Newtonsoft.Json serialization of this type through
    /// MachineTwinGantryConfigJsonConverter.
    /// </summary>
    [JsonConverter(typeof(MachineTwinGantryConfigJsonConverter))]
    public class MachineTwinGantryConfig : IHalInstancedModule, IHalModule, IHalEntry, IMachineComponentConfig
    {
        public string ComponentConfigTitle => "Twin Gantry";
        public int ComponentOutputPriority => 900;
        public string ModuleName => "twingantry";

        /// <summary>
        /// The coordinate letter builds both the option key that is looked up and the prefix of
        /// every HAL net name that is emitted.
        /// </summary>
        public TitledProperty<string> Coordinate { get; }

        public TitledProperty<string> InstanceNameOverride { get; }

        /// <summary>
        /// Filled only by the constructor and exposed read-only through Functions.
        /// </summary>
        private readonly List<MachineHalFunctConfig> funcs_ = new();
        public IEnumerable<MachineHalFunctConfig> Functions => funcs_;

        /// <summary>
        /// Nothing in this class adds to this list, so Depends yields no types.
        /// </summary>
        private readonly List<Type> depends_ = new();
        public IEnumerable<Type> Depends => depends_;

        public MachineTwinGantryConfig(string instanceNameOverride, string coordinate)
        {
            InstanceNameOverride = new("Instance Name", instanceNameOverride);
            Coordinate = new("Coordinate", coordinate);
            // Both functions run on servo-thread, with 999 and 11 passed as the third constructor
            // argument.
            funcs_.Add(new("read", "servo-thread", 999, null));
            funcs_.Add(new("write", "servo-thread", 11, null));
        }

        /// <summary>
        /// With an empty coordinate, the option key looked up becomes just "gantry_off_".
        /// </summary>
        public static MachineTwinGantryConfig GetDefaultConfig() 
            => new(string.Empty, string.Empty);

        public string InstancePrefix => InstanceName;

        /// <summary>
        /// A null override becomes an empty string, which InstancePrefix and GetInstanceName also
        /// return.
        /// </summary>
        public string InstanceName => InstanceNameOverride.Value ?? string.Empty;

        public bool IsTwinGantry(IEnumerable<ConfigKvp>? opts)
            => IsTwinGantry(opts, out var offset);

        private bool IsTwinGantry(IEnumerable<ConfigKvp>? opts, out double offset)
        {
            // Only the first key that matches counts; for coordinate Y, the key compared against
            // is "gantry_off_Y".
            var offsetInfo = opts?.FirstOrDefault(x => x.Key.CompareLowerNoWhitespace("gantry_off_" + Coordinate.Value));

            // If the key is present but its value does not parse as a double, the gantry counts as
            // inactive and the offset is 0.0.
            if (offsetInfo is not null && double.TryParse(offsetInfo.Value.ToLowerInvariant(), out var val))
            {
                offset = val;
                return true;
            }

            offset = 0.0;
            return false;
        }

        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp>? opts)
        {
            if (IsTwinGantry(opts, out _))
            {
                sb.AppendUnixLine($"newinst {ModuleName} {InstanceName}");
            }
        }

        public string GetInstanceName(object? arg)
            => InstanceName;

        /// <summary>
        /// Net and pin names are lowercased, so coordinate "Y" with instance "TG" gives pairs such
        /// as y-main-home to tg.main-home-sw.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComps, IEnumerable<ConfigKvp>? opts)
        {
            var coordLower = Coordinate.Value.ToLowerInvariant();
            var instanceLower = InstanceName.ToLowerInvariant();
            if (IsTwinGantry(opts, out var offsetToSecondary))
            {
                sb.AppendUnixLine(string.Empty);
                sb.AppendUnixLine($"# Twin Gantry - {Coordinate.Value.ToUpperInvariant()}");
                sb.AppendUnixLine(string.Empty);

                HalHelpers.AppendHalNetConnection(sb, $"{coordLower}-main-home", $"{instanceLower}.main-home-sw");
                HalHelpers.AppendHalNetConnection(sb, $"{coordLower}-sec-home", $"{instanceLower}.sec-home-sw");
                HalHelpers.AppendHalNetConnection(sb, $"{coordLower}-home", $"{instanceLower}.home-sw");
                HalHelpers.AppendHalNetConnection(sb, $"{coordLower}-homing", $"{instanceLower}.axis-homing");
                // Axes may be null, and the axis is matched by coordinate with
                // CompareLowerNoWhitespace.
                var axis = commonComps.Axes?.Axes.FirstOrDefault(x => x.Coordinate.Value.CompareLowerNoWhitespace(Coordinate.Value));

                // The three static settings are emitted only when a matching axis with a homing
                // config exists; each value is written as "[section](key)" from that axis.
                if (axis != null && axis.HomingConfig != null)
                {
                    HalHelpers.AppendStaticHalPinSetting(sb, $"{instanceLower}.axis-latch-vel", $"[{axis.IniSectionTitle}]({axis.HomingConfig.LatchVelocity.Key})");
                    HalHelpers.AppendStaticHalPinSetting(sb, $"{instanceLower}.axis-max-acc", $"[{axis.IniSectionTitle}]({axis.MaxAcceleration.Key})");
                    HalHelpers.AppendStaticHalPinSetting(sb, $"{instanceLower}.axis-max-vel", $"[{axis.IniSectionTitle}]({axis.MaxVelocity.Key})");
                }

                HalHelpers.AppendHalNetConnection(sb, $"{coordLower}-pos-cmd", $"{instanceLower}.axis-pos-cmd");
                HalHelpers.AppendHalNetConnection(sb, $"{coordLower}-main-pos-cmd", $"{instanceLower}.main-pos-cmd");
                HalHelpers.AppendHalNetConnection(sb, $"{coordLower}-sec-pos-cmd", $"{instanceLower}.sec-pos-cmd");
                HalHelpers.AppendHalNetConnection(sb, $"{coordLower}-joint-vel-cmd", $"{instanceLower}.axis-vel-cmd");

                // The parsed offset is formatted with six decimals in the invariant culture, so
                // 12.5 becomes "12.500000".
                HalHelpers.AppendStaticHalPinSetting(sb, $"{instanceLower}.sec-home-offset", FormattableString.Invariant($"{offsetToSecondary:F6}"));
            }
        }
    }
}
