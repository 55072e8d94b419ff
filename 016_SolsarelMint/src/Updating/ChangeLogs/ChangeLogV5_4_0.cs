/*
 * Provides the release notes for 5.4.0, the longest entry listed, covering torch graphics, rotary
 * toolpaths, program restart, tilt-head defaults, safe moves on the W and C axes, offset editing,
 * MDI icons, XR configuration and controller fixes.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_4_0 : IChangeLogEntry
    {
        /// <summary>
        /// Readonly and static, so it is built once and shared by every instance through
        /// ChangeText.
        /// </summary>
        private static readonly string changeText_;

        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        /// <summary>
        /// Runs once before the type is first used and builds sixteen lines in order: the header,
        /// fourteen indented items and the end marker, each ending in a newline from AppendLine.
        /// </summary>
        static ChangeLogV5_4_0()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.4.0 ---");
            builder.AppendLine("    * Correct torch tilt visualization");
            builder.AppendLine("    * Fix torch clipping while moving in the graphics view");
            builder.AppendLine("    * Keep mouse rotation, pan, and zoom shortcuts consistent");
            builder.AppendLine("    * Show rotary toolpaths turning beneath the torch");
            builder.AppendLine("    * Fix toolpath highlighting when selecting NC code");
            builder.AppendLine("    * Keep the main toolpath visible during program restart");
            builder.AppendLine("    * Allow returning from a restart to the main program before homing");
            builder.AppendLine("    * Update XR12PlusV2 tilt-head defaults");
            builder.AppendLine("    * Support W- and C-axis safe moves and fix C-axis parking");
            builder.AppendLine("    * Don't allow offset changes while program is running");
            builder.AppendLine("    * Fix W-axis work offset editing");
            builder.AppendLine("    * Restore MDI Send, Stop, and Sync button icons");
            builder.AppendLine("    * Fix XR6 and XR12 configuration generation");
            builder.AppendLine("    * Controller bug fixes");
            builder.AppendLine("--- End MINT 5.4.0 ---");

            changeText_ = builder.ToString();
        }
    }
}
