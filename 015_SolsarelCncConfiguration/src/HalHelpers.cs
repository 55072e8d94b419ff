/*
 * Shared HAL-writing constants and StringBuilder extensions. It holds name byte limits, the servo
 * thread name, net name fragments and function priority numbers. The helpers emit net and setp
 * commands as single lines with Unix line endings.
 */
using Solsarel.Core;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    public static class HalHelpers
    {
        /// <summary>
        /// These byte limits are the same 41 and 127 that HalEmissionValidator applies to HAL
        /// names.
        /// </summary>
        public const int HAL_LEGACY_NAME_LENGTH = 41;
        public const int HAL_MAX_NAME_LENGTH = 127;
        /// <summary>
        /// An empty or whitespace name passes this check. Otherwise the name's UTF-8 byte count
        /// must not exceed 41.
        /// </summary>
        public static bool IsLegacyHalNameLengthValid(string name) => string.IsNullOrWhiteSpace(name) || Encoding.UTF8.GetByteCount(name) <= HAL_LEGACY_NAME_LENGTH;
        public const string HAL_SERVO_THREAD = "servo-thread";

        // axis
        public const string HAL_NET_MAIN_POSCMD = "-main-pos-cmd";
        public const string HAL_NET_SEC_POSCMD = "-sec-pos-cmd";
        public const string HAL_NET_POSCMD = "-pos-cmd";
        public const string HAL_NET_POSFB = "-pos-fb";
        public const string HAL_NET_MOTPOSCMD = "-motion-pos-cmd";
        public const string HAL_NET_JOINTVELCMD = "-joint-vel-cmd";
        public const string HAL_NET_JOINTPOSCMD = "-joint-pos-cmd";
        public const string HAL_NET_AXEN = "-en";
        public const string HAL_NET_AXFAULT = "-flt";
        public const string HAL_NET_AXHOME = "-home";
        public const string HAL_NET_AX_MAIN_HOME = "-main-home";
        public const string HAL_NET_AX_SEC_HOME = "-sec-home";
        public const string HAL_NET_AXHOMED = "-homed";
        public const string HAL_NET_AXHOMING = "-homing";
        public const string HAL_NET_AXPOSLIM = "-pos-lim";
        public const string HAL_NET_AXNEGLIM = "-neg-lim";
        public const string HAL_NET_INDEXEN = "-index-en";

        // spindle
        public const string HAL_NET_SPINDLE_ON = "spindle-on";
        public const string HAL_NET_SPINDLE_AT_SPEED = "spindle-at-speed";
        public const string HAL_NET_SPINDLE_SPEED = "spindle-speed";
        public const string HAL_NET_SPINDLE_MIN_SPEED = "spindle-speed-min";
        public const string HAL_NET_SPINDLE_MAX_SPEED = "spindle-speed-max";
        public const string HAL_NET_SPINDLE_ERROR = "spindle-err";

        public const string HAL_NET_MACHINE_ENABLED = "mach-en";
        public const string HAL_POS_DEP_COMP_NAME = "posdepcomp";
        public const string HAL_MPDO_FORCE_KEY_PREFIX = "mpdoforce";


        public const string HAL_NET_UI_ABORT = "ui-abort";

        /// <summary>
        /// Writes "net NET [TARGET] &lt;= SOURCE". For example, net "x-en", source "a.out" and
        /// target "b.in" give "net x-en b.in &lt;= a.out". A null or empty target leaves out the
        /// middle part.
        /// </summary>
        public static void AppendHalNewNetConnection(this StringBuilder sb, string net, string source, string target = null)
        {
            sb.Append("net " + net); // don't use fstring
            if (!string.IsNullOrEmpty(target))
                sb.Append(" " + target);
            sb.Append(" <= " + source);
            sb.AppendUnixNewLine();
        }


        /// <summary>
        /// Writes "net NET =&gt; TARGET" with no source, adding one more reader to a net.
        /// </summary>
        public static void AppendHalNetConnection(this StringBuilder sb, string net, string target)
        {
            sb.AppendUnixLine("net " + net + " => " + target);
        }


        // component priority

        public const int HAL_MOTION_COMMAND_PRIORITY = 500;
        public const int HAL_MOTION_CONTROLLER_PRIORITY = 490;
        public const int HAL_ESTOP_UPDATE_PRIORITY = 900;
        public const int HAL_HM2_READ_PRIORITY = 1000;
        public const int HAL_GANTRY_READ_PRIORITY = 999;
        public const int HAL_LATE_FUNC_PRIORITY = 250;
        public const int HAL_HM2_WRITE_PRIORITY = 10;
        public const int HAL_GANTRY_WRITE_PRIORITY = 11;
        public const int HAL_BTINT_UPDATE_PRIORITY = 800;
        public const int HAL_PROBE_MUX_UPDATE_PRIORITY = 700;
        public const int HAL_ETHC_READ_PRIORITY = 1000;
        public const int HAL_ETHC_WRITE_PRIORITY = 999;

        /// <summary>
        /// Writes "setp TARGET VALUE" as one line. The value is already a string, so it is emitted
        /// exactly as passed in.
        /// </summary>
        public static void AppendStaticHalPinSetting(this StringBuilder sb, string target, string value)
        {
            sb.AppendUnixLine(FormattableString.Invariant($"setp {target} {value}"));
        }
    }
}
