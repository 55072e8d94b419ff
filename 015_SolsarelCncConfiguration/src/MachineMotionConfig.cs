/*
 * Describes the motion-controller section of a machine configuration and writes it out two ways.
 * AppendIniData writes the INI keys of the EMCMOT section. AppendHalModuleInstantiate writes HAL
 * loadrt lines that point back at those INI keys. It also wires extra nets when the tilt
 * kinematics module is chosen. An optional trajectory-planner shadow config can be attached
 * through AssignTpShadow before the HAL output is produced, and it adds arguments to the motion
 * module line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// JSON reading and writing for this type is handled by MachineMotionConfigJsonConverter.
    /// </summary>
    [JsonConverter(typeof(MachineMotionConfigJsonConverter))]
    public class MachineMotionConfig : IniSection, IHalModule, IMachineComponentConfig
    {
        /// <summary>
        /// Compared by exact string against Kinematics.Value to decide whether the tilt-kinematics
        /// nets are emitted.
        /// </summary>
        private const string XR_TILT_KINS_NAME = "xrtiltkins";
        public string ComponentConfigTitle => "Motion";
        public int ComponentOutputPriority => int.MinValue;
        /// <summary>
        /// Builds an INI reference from the section title in brackets plus the Motion property's
        /// key. With the title set to "EMCMOT" in the constructor, it starts with "[EMCMOT]".
        /// </summary>
        public string ModuleName => $"[{IniSectionTitle}]{Motion.Key}";
        public string InstancePrefix => string.Empty;
        public IniTitledProperty<string> Motion { get; }
        /// <summary>
        /// This is a plain TitledProperty, not an INI property, so AppendIniData never writes it.
        /// It reaches the output only through the HAL loadrt lines and JSON.
        /// </summary>
        public TitledProperty<string> Kinematics { get; }
        public IniTitledProperty<double> CommunicationTimeout { get; }
        public IniTitledProperty<double> CommunicationWait { get; }
        public IniTitledProperty<int> PeriodNs { get; }
        public IniTitledProperty<int> NumDio { get; }

        /// <summary>
        /// Both HAL functions are attached to "servo-thread". Each is given its own number, 500 for
        /// the command handler and 490 for the controller.
        /// </summary>
        private readonly List<MachineHalFunctConfig> funcs_ = new List<MachineHalFunctConfig>();
        public IEnumerable<MachineHalFunctConfig> Functions => funcs_;

        /// <summary>
        /// Lists MachineTrajectoryConfig as a dependency. The loadrt line reads num_joints from the
        /// [TRAJ]AXES INI key.
        /// </summary>
        private readonly List<System.Type> depends_ = new List<System.Type>();
        public IEnumerable<System.Type> Depends => depends_;
        /// <summary>
        /// Stays null unless AssignTpShadow is called. While null, the motion module line carries
        /// no shadow arguments.
        /// </summary>
        private MachineTpShadowConfig tpShadow_;

        public MachineMotionConfig(double timeout, double waittime, int periodns, int numdio, string kinematics)
        {
            IniSectionTitle = "EMCMOT";
            // The Motion property holds the value "motmod" and is fixed here; the JSON converter
            // neither reads nor writes it.
            Motion = new IniTitledProperty<string>("Motion", "EMCMOT", "motmod");
            CommunicationTimeout = new IniTitledProperty<double>("Communication Timeout", "COMM_TIMEOUT", timeout);
            CommunicationWait = new IniTitledProperty<double>("Communication Wait", "COMM_WAIT", waittime);
            PeriodNs = new IniTitledProperty<int>("Period (ns)", "SERVO_PERIOD", periodns);
            NumDio = new IniTitledProperty<int>("Number DIO", "NUM_DIO", numdio);
            Kinematics = new TitledProperty<string>("Kinematics", kinematics);
            funcs_.Add(new MachineHalFunctConfig("motion-command-handler", "servo-thread", 500));
            funcs_.Add(new MachineHalFunctConfig("motion-controller", "servo-thread", 490));
            depends_.Add(typeof(MachineTrajectoryConfig));
        }

        public override void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // The base call runs first, so the section's shared output comes before these keys.
            // The keys then follow in this fixed order.
            base.AppendIniData(sb, opts);
            Motion.AppendDefault(sb);
            PeriodNs.AppendDefault(sb);
            // The two timing values are doubles and are written with AppendDouble rather than
            // AppendDefault.
            CommunicationTimeout.AppendDouble(sb);
            CommunicationWait.AppendDouble(sb);
            NumDio.AppendDefault(sb);
        }

        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // The kinematics module is loaded before the motion module, whose line names the same
            // module in its kins= argument.
            sb.AppendUnixLine($"loadrt {Kinematics.Value}");
            // The two branches write the same line, except that the second one adds the shadow
            // config's motion module arguments at the end. Invariant formatting keeps the output
            // independent of the current culture.
            if (tpShadow_ == null)
                sb.AppendUnixLine(FormattableString.Invariant(
                    $"loadrt {ModuleName} num_joints=[TRAJ]AXES num_dio=[{IniSectionTitle}]{NumDio.Key} servo_period_nsec=[{IniSectionTitle}]{PeriodNs.Key} kins={Kinematics.Value}"));
            else
                sb.AppendUnixLine(FormattableString.Invariant(
                    $"loadrt {ModuleName} num_joints=[TRAJ]AXES num_dio=[{IniSectionTitle}]{NumDio.Key} servo_period_nsec=[{IniSectionTitle}]{PeriodNs.Key} kins={Kinematics.Value} {tpShadow_.GetMotionModuleArguments()}"));
            // Only the exact name "xrtiltkins" gets this wiring. It creates nets for the tilt
            // offsets and the tool coordinates. The kin-sel net links motion.digital-out-31 to the
            // module's kin-sel pin and then also to motion.switch-kinematics.
            if (Kinematics.Value == XR_TILT_KINS_NAME)
            {
                sb.AppendHalNewNetConnection("tilt-joint2-s-off", "xrtiltkins.joint2-s-off");
                sb.AppendHalNewNetConnection("tilt-joint2-a-off", "xrtiltkins.joint2-a-off");
                sb.AppendHalNewNetConnection("tilt-joint2-alpha", "xrtiltkins.joint2-alpha");
                sb.AppendHalNewNetConnection("tilt-toolx", "xrtiltkins.toolx");
                sb.AppendHalNewNetConnection("tilt-tooly", "xrtiltkins.tooly");
                sb.AppendHalNewNetConnection("tilt-toolz", "xrtiltkins.toolz");
                sb.AppendHalNewNetConnection("kin-sel", "motion.digital-out-31", "xrtiltkins.kin-sel");
                sb.AppendHalNetConnection("kin-sel", "motion.switch-kinematics");
            }
        }

        /// <summary>
        /// Overwrites any earlier assignment without a check. Passing null brings back the plain
        /// motion module line.
        /// </summary>
        internal void AssignTpShadow(MachineTpShadowConfig tpShadow)
        {
            tpShadow_ = tpShadow;
        }

        public static MachineMotionConfig GetDefaultConfig()
        {
            // The defaults are a 0.5 communication timeout, a 0.01 wait, a servo period of 1000000
            // ns, 16 DIO and "trivkins" kinematics.
            return new MachineMotionConfig(0.5, 0.01, 1000000, 16, "trivkins");
        }
    }
}
