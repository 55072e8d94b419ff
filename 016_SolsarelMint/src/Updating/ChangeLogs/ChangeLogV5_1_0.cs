/*
 * Provides the release notes for 5.1.0 about controller startup diagnostics, moving the kinematic
 * correction to the W axis, tilt-head path rendering and NC handling.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_1_0 : IChangeLogEntry
    {
        /// <summary>
        /// Readonly, so the static constructor is its only writer; every instance reads this one
        /// string through ChangeText.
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
        /// Runs once before the first instance is created and builds six lines, a header, four
        /// indented items and an end marker, each ending in a newline.
        /// </summary>
        static ChangeLogV5_1_0()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.1.0 ---");
            builder.AppendLine("    * Improve controller startup error reporting and diagnostics");
            builder.AppendLine("    * Kinematic correction applied to W instead of Z axis");
            builder.AppendLine("    * Correct XR tilt-head path rendering for M128 and M129 kinematics");
            builder.AppendLine("    * Improve NC loading, jogging, and probing behavior");
            builder.AppendLine("--- End MINT 5.1.0 ---");

            changeText_ = builder.ToString();
        }
    }
}
