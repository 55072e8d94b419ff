/*
 * Describes the [TRAJ] INI section of the machine configuration and loads the HAL module "tp". The
 * constructor stores the timing, velocity, unit and arc-blend values, with ArcBlendEnable fixed to
 * true and ArcBlendFallbackEnable fixed to false. AxesCount and Coordinates stay null until
 * AssignAxes derives them from the axis list; AppendIniData writes them, so AssignAxes has to run
 * first. GetDefaultConfig supplies a preset instance, and Depends names MachineHaltalkConfig as a
 * prerequisite type.
 */
namespace Solsarel.Cnc.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Solsarel.Core;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [JsonConverter(typeof(MachineTrajectoryConfigJsonConverter))]
    public class MachineTrajectoryConfig : IniSection, IHalModule, IMachineComponentConfig
    {
        public string ComponentConfigTitle { get { return "Trajectory"; } }
        public int ComponentOutputPriority { get; } = int.MinValue;

        public string ModuleName
        {
            get
            {
                return "tp";
            }
        }
        public string InstancePrefix { get { return string.Empty; } }

        public IniTitledProperty<double> CycleTime { get; }
        public IniTitledProperty<double> MaxVelocity { get; }
        public IniTitledProperty<double> DefaultVelocity { get; }
        public IniTitledProperty<string> LinearUnits { get; }
        public IniTitledProperty<string> AngularUnits { get; }
        public IniTitledProperty<bool> ArcBlendEnable { get; }
        public IniTitledProperty<bool> ArcBlendFallbackEnable { get; }
        public IniTitledProperty<int> ArcBlendOptimizationDepth { get; }
        public IniTitledProperty<int> ArcBlendGapCycles { get; }
        public IniTitledProperty<double> ArcBlendRampFrequency { get; }
        /// <summary>
        /// Set only by AssignAxes; null until then.
        /// </summary>
        public IniTitledProperty<int> AxesCount { get; private set; }
        public IniTitledProperty<string> Coordinates { get; private set; }

        /// <summary>
        /// Returns null rather than an empty sequence, so callers get no function entries from this
        /// module.
        /// </summary>
        public IEnumerable<MachineHalFunctConfig> Functions
        {
            get
            {
                return null;
            }
        }
        public IEnumerable<Type> Depends { get { return depends_; } }
        /// <summary>
        /// Filled once in the constructor with MachineHaltalkConfig.
        /// </summary>
        private List<Type> depends_ = new List<Type>();

        /// <summary>
        /// Arc blend enable and fallback are not parameters; they are always created as true and
        /// false.
        /// </summary>
        public MachineTrajectoryConfig(double cycletime,
            double maxVel,
            double defaultVel,
            string linearUnits,
            string angularUnits,
            int abOptimizationDepth,
            int abGapCycles,
            double abFrequency)
        {
            this.IniSectionTitle = "TRAJ";

            this.CycleTime = new IniTitledProperty<double>(
                "Cycle Time",
                "CYCLE_TIME",
                cycletime);

            this.DefaultVelocity = new IniTitledProperty<double>(
                "Default Velocity",
                "DEFAULT_VELOCITY",
                defaultVel);

            this.MaxVelocity = new IniTitledProperty<double>(
                "Maximum Velocity",
                "MAX_VELOCITY",
                maxVel);

            this.LinearUnits = new IniTitledProperty<string>(
                "Linear Units",
                "LINEAR_UNITS",
                linearUnits);

            this.AngularUnits = new IniTitledProperty<string>(
                "Angular Units",
                "ANGULAR_UNITS",
                angularUnits);

            this.ArcBlendEnable = new IniTitledProperty<bool>(
                "Arc Blend Enable",
                "ARC_BLEND_ENABLE",
                true);

            this.ArcBlendFallbackEnable = new IniTitledProperty<bool>(
                "Arc Blend Fallback Enable",
                "ARC_BLEND_FALLBACK_ENABLE",
                false);

            this.ArcBlendOptimizationDepth = new IniTitledProperty<int>(
                "Arc Blend Optimization Depth",
                "ARC_BLEND_OPTIMIZATION_DEPTH",
                abOptimizationDepth);

            this.ArcBlendGapCycles = new IniTitledProperty<int>(
                "Arc Blend Gap Cycles",
                "ARC_BLEND_GAP_CYCLES",
                abGapCycles);

            this.ArcBlendRampFrequency = new IniTitledProperty<double>(
                "Arc Blend Ramp Frequency",
                "ARC_BLEND_RAMP_FREQ",
                abFrequency);

            this.depends_.Add(typeof(MachineHaltalkConfig));
        }

        /// <summary>
        /// Counts the axes and then enumerates them again, so a lazily built sequence is evaluated
        /// twice. For axes with coordinates x, y and z it gives AXES=3 and COORDINATES "X Y Z":
        /// each coordinate gets a leading space, the joined text is trimmed and upper-cased.
        /// Calling it again replaces both properties.
        /// </summary>
        public void AssignAxes(IEnumerable<MachineAxisConfig> axes)
        {
            this.AxesCount = new IniTitledProperty<int>(
                "Number of Axes",
                "AXES",
                axes.Count());

            StringBuilder sb = new StringBuilder();
            foreach (var axis in axes)
            {
                sb.Append(" " + axis.Coordinate.Value);
            }

            this.Coordinates = new IniTitledProperty<string>(
                "Coordinates",
                "COORDINATES",
                sb.ToString().Trim().ToUpperInvariant());
        }

        /// <summary>
        /// Writes the base output first, then the axis keys, then the rest in a fixed order;
        /// booleans go through AppendBoolZeroOne and doubles through AppendDouble rather than
        /// AppendDefault.
        /// </summary>
        public override void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            base.AppendIniData(sb, opts);
            this.AxesCount.AppendDefault(sb);
            this.Coordinates.AppendDefault(sb);
            this.CycleTime.AppendDouble(sb);
            this.LinearUnits.AppendDefault(sb);
            this.AngularUnits.AppendDefault(sb);
            this.ArcBlendEnable.AppendBoolZeroOne(sb);
            this.ArcBlendFallbackEnable.AppendBoolZeroOne(sb);
            this.ArcBlendOptimizationDepth.AppendDefault(sb);
            this.ArcBlendGapCycles.AppendDefault(sb);
            this.ArcBlendRampFrequency.AppendDouble(sb);
            this.MaxVelocity.AppendDouble(sb);
            this.DefaultVelocity.AppendDouble(sb);
        }

        /// <summary>
        /// Emits "loadrt tp"; opts is not used and no arguments are passed to the module.
        /// </summary>
        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendUnixLine("loadrt " + this.ModuleName);
        }

        /// <summary>
        /// Positional preset: cycle time 0.01, maximum and default velocity 0.0, units "in" and
        /// "deg", optimization depth 200, gap cycles 4, ramp frequency 20.0.
        /// </summary>
        public static MachineTrajectoryConfig GetDefaultConfig()
        {
            return new MachineTrajectoryConfig(
                0.01,
                0.0,
                0.0,
                "in",
                "deg",
                200,
                4,
                20.0);
        }
    }
}
