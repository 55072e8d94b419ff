/*
 * Holds release notes for MINT versions, one class per version, each exposing a fixed multi-line
 * text through ChangeText. Each class builds its text once in a static constructor: a "--- Changes
 * for MINT x: ---" header, indented "*" bullet lines and a matching end line, each followed by
 * Environment.NewLine. The backing field is static, so every instance of a class returns the same
 * string. Nothing in these classes selects or orders the entries.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using Serilog;
using Splat;
using Velopack;
using Newtonsoft.Json;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    #region MINT_CHNG_LOG_ENTRIES
    /// <summary>
    /// Text for 4.16.3 is four lines: header, two bullets and footer. A new bullet goes between
    /// header and footer as one more AppendLine, keeping the four-space indent and "* " prefix so
    /// it lines up with the other entries.
    /// </summary>
    public class ChangeLogV4_16_3 : IChangeLogEntry
    {
        /// <summary>
        /// Assigned only by the static constructor, which the runtime runs before ChangeText can
        /// first be read, so the getter never sees null.
        /// </summary>
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }
        /// <summary>
        /// Runs once per process for this class. Later instances reuse the built string instead of
        /// rebuilding it.
        /// </summary>
        static ChangeLogV4_16_3()
        {
            StringBuilder sb = new StringBuilder();
            // The interpolated strings have no placeholders, so "$" changes nothing. The version
            // in the header is typed by hand and is not checked against the class name.
            sb.AppendLine($"--- Changes for MINT 4.16.3: ---");
            sb.AppendLine($"    * Drill Head restart improvements");
            sb.AppendLine($"    * Enable rendering sub routines with return values");
            sb.AppendLine($"--- End MINT 4.16.3 ---");
            changeText_ = sb.ToString();
        }
    }

    /// <summary>
    /// Entry for 4.16.0 with a single bullet, giving three lines of text in all.
    /// </summary>
    public class ChangeLogV4_16_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }
        static ChangeLogV4_16_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.16.0: ---");
            sb.AppendLine($"    * THC: Hotfix workaround for code generation issue in CAM software");
            sb.AppendLine($"--- End MINT 4.16.0 ---");
            changeText_ = sb.ToString();
        }
    }
    /// <summary>
    /// 4.15.2 has one bullet that ends with a period, unlike the 4.16 entries. The text is shown
    /// exactly as written, so punctuation differences stay visible.
    /// </summary>
    public class ChangeLogV4_15_2 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }
        static ChangeLogV4_15_2()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.15.2: ---");
            sb.AppendLine($"    * Point THC gains at correct values.");
            sb.AppendLine($"--- End MINT 4.15.2 ---");
            changeText_ = sb.ToString();
        }
    }
    /// <summary>
    /// 4.15.0 lists two bullets, both ending in a period.
    /// </summary>
    public class ChangeLogV4_15_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }
        static ChangeLogV4_15_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.15.0: ---");
            sb.AppendLine($"    * Consumable Tracking.");
            sb.AppendLine($"    * THC Improvements.");
            sb.AppendLine($"--- End MINT 4.15.0 ---");
            changeText_ = sb.ToString();
        }
    }

    /// <summary>
    /// 4.14.0 carries one bullet about drill head support.
    /// </summary>
    public class ChangeLogV4_14_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_14_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.14.0: ---");
            sb.AppendLine($"    * Drill head support for XR6.");
            sb.AppendLine($"--- End MINT 4.14.0 ---");
            changeText_ = sb.ToString();
        }
    }
    

    /// <summary>
    /// 4.12.0 has three bullets, making five lines with header and footer.
    /// </summary>
    public class ChangeLogV4_12_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_12_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.12.0: ---");
            sb.AppendLine($"    * Workaround large voltage measurements in some Powermax units.");
            sb.AppendLine($"    * Drill head support for XR12.");
            sb.AppendLine($"    * Restart logic improvements.");
            sb.AppendLine($"--- End MINT 4.12.0 ---");
            changeText_ = sb.ToString();
        }
    }
    
    /// <summary>
    /// 4.9.0 has four bullets. Its "&gt;=" appears literally in the output because the text is
    /// neither escaped nor formatted.
    /// </summary>
    public class ChangeLogV4_9_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_9_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.9.0: ---");
            sb.AppendLine($"    * Dynamic control of Yaskawa EtherCAT motor gains");
            sb.AppendLine($"    * Apply marking/dimpling settings for 45XP to any material thickness");
            sb.AppendLine($"    * Force SheetCAM tools to have a pierce height >= cut height");
            sb.AppendLine($"    * Add round tube straight cutting wizard");
            sb.AppendLine($"--- End MINT 4.9.0 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.8.1 has two bullets. The first ends with a space before its newline, and that space is
    /// kept in ChangeText.
    /// </summary>
    public class ChangeLogV4_8_1 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_8_1()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.8.1: ---");
            sb.AppendLine($"    * Add light tower blink code for breakaway override ");
            sb.AppendLine($"    * Backend localization improvements");
            sb.AppendLine($"--- End MINT 4.8.1 ---");
            changeText_ = sb.ToString();
        }

    }


    /// <summary>
    /// 4.8.0 has three bullets. The model name in parentheses is part of the literal text.
    /// </summary>
    public class ChangeLogV4_8_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_8_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.8.0: ---");
            sb.AppendLine($"    * Add support for a light tower");
            sb.AppendLine($"    * Allow probing system to automatically reset a fault condition (CS1200)");
            sb.AppendLine($"    * Improve localization support");
            sb.AppendLine($"--- End MINT 4.8.0 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.7.1 has five bullets, seven lines in all, the first flagged as a hotfix.
    /// </summary>
    public class ChangeLogV4_7_1 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_7_1()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.7.1: ---");
            sb.AppendLine($"    * Hotfix - Fix crash when aborting MDI command");
            sb.AppendLine($"    * Correct consumable part number references in some Hypertherm tables");
            sb.AppendLine($"    * Fix pausing simultaneously with error message requiring controller reset");
            sb.AppendLine($"    * Keyboard validation waits longer before accepting input");
            sb.AppendLine($"    * Reenable cycletime monitor");
            sb.AppendLine($"--- End MINT 4.7.1 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.7.0 has three bullets, the last a general line for bug fixes.
    /// </summary>
    public class ChangeLogV4_7_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_7_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.7.0: ---");
            sb.AppendLine($"    * Add XR12");
            sb.AppendLine($"    * Fix crash if network disconnects during file sync");
            sb.AppendLine($"    * Bug fixes and improvements");
            sb.AppendLine($"--- End MINT 4.7.0 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.6.6 is declared ahead of 4.6.7, so declaration order here is not strict version order. It
    /// has two bullets.
    /// </summary>
    public class ChangeLogV4_6_6 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_6_6()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.6.6: ---");
            sb.AppendLine($"    * Change jog behavior to respect head break status");
            sb.AppendLine($"    * XR6 Tube Stabilizer GPIO update");
            sb.AppendLine($"--- End MINT 4.6.6 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.6.7 has one bullet about table configurations.
    /// </summary>
    public class ChangeLogV4_6_7 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_6_7()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.6.7: ---");
            sb.AppendLine($"    * Add configurations for MPR2 5x5 tables");
            sb.AppendLine($"--- End MINT 4.6.7 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.6.5 has one bullet about restart probing.
    /// </summary>
    public class ChangeLogV4_6_5 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_6_5()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.6.5: ---");
            sb.AppendLine($"    * Correct restart probing behavior depending on program type");
            sb.AppendLine($"--- End MINT 4.6.5 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.6.4 has four bullets, ending with a catch-all for minor fixes.
    /// </summary>
    public class ChangeLogV4_6_4 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_6_4()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.6.4: ---");
            sb.AppendLine($"    * Rotary rendering/restart improvements");
            sb.AppendLine($"    * Wizard option for leveling around existing center");
            sb.AppendLine($"    * EtherCAT improvements");
            sb.AppendLine($"    * Minor bug fixes");
            sb.AppendLine($"--- End MINT 4.6.4 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.6.2 has seven bullets, nine lines in all, the longest text in this file.
    /// </summary>
    public class ChangeLogV4_6_2 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_6_2()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.6.2: ---");
            sb.AppendLine($"    * Update control kernel");
            sb.AppendLine($"    * Update communication firmware to support i225 NIC");
            sb.AppendLine($"    * Add automatic ethercat slave device firmware update mechanism");
            sb.AppendLine($"    * Import rotary programs from old Camalot posts correctly depending on machine axis orientation");
            sb.AppendLine($"    * Duty cycle measurement for plasma activity");
            sb.AppendLine($"    * Cycle time measurements");
            sb.AppendLine($"    * Display number of pierces in a program");
            sb.AppendLine($"--- End MINT 4.6.2 ---");
            changeText_ = sb.ToString();
        }

    }
    
    /// <summary>
    /// 4.6.0 has two bullets, each enabling support for a module or machine.
    /// </summary>
    public class ChangeLogV4_6_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_6_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.6.0: ---");
            sb.AppendLine($"    * Enable support for CS1200 module");
            sb.AppendLine($"    * Enable support for XR6");
            sb.AppendLine($"--- End MINT 4.6.0 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.5.1 is declared before 4.5.2, again out of descending order. It has one bullet.
    /// </summary>
    public class ChangeLogV4_5_1 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_5_1()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.5.1: ---");
            sb.AppendLine($"    * Ethercat synchronization improvements");
            sb.AppendLine($"--- End MINT 4.5.1 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.5.2 has one bullet about fault detection timing during enable.
    /// </summary>
    public class ChangeLogV4_5_2 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_5_2()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.5.2: ---");
            sb.AppendLine($"    * Ethercat: Increase delay time for fault detection during enable");
            sb.AppendLine($"--- End MINT 4.5.2 ---");
            changeText_ = sb.ToString();
        }

    }

    /// <summary>
    /// 4.5.0 has six bullets, the first three describing fixes.
    /// </summary>
    public class ChangeLogV4_5_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_5_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.5.0: ---");
            sb.AppendLine($"    * Fix restart generation for programs that use block numbers");
            sb.AppendLine($"    * Fix Move-To-Last going to incorrect location (relative instead of absolute position)");
            sb.AppendLine($"    * Correct package mismatch for firmware and torch interface");
            sb.AppendLine($"    * Add new soft arc okay logic");
            sb.AppendLine($"    * Edge detection functionality and control improvements");
            sb.AppendLine($"    * Flameout detection during cut");
            sb.AppendLine($"--- End MINT 4.5.0 ---");
            changeText_ = sb.ToString();
        }
    }

    /// <summary>
    /// 4.3.0 is the last class in the region and the oldest version here, with four bullets.
    /// </summary>
    public class ChangeLogV4_3_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        static ChangeLogV4_3_0()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"--- Changes for MINT 4.3.0: ---");
            sb.AppendLine($"    * Remove requirement for homing machine after head breakaway");
            sb.AppendLine($"    * First release of MMPR2 family machines");
            sb.AppendLine($"    * Add Powermax Sync family cut tables");
            sb.AppendLine($"    * Routing improvements");
            sb.AppendLine($"--- End MINT 4.3.0 ---");
            changeText_ = sb.ToString();
        }

    }
    #endregion
}
