/*
 * Provides the release notes for 4.20.0 on spindle alarm aborts, kinematics for complex systems
 * and feed rate mode output during restart.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_20_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Runs once before the type is first used; the three items sit between the start and end
        /// markers, five lines in all.
        /// </summary>
        static ChangeLogV4_20_0()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.20.0: ---");
            builder.AppendLine("    * Enforce abort when VFD reports spindle alarm");
            builder.AppendLine("    * Kinematics support for complex systems");
            builder.AppendLine("    * Correct feed rate mode output in restart");

            builder.AppendLine("--- End MINT 4.20.0 ---");
            changeText_ = builder.ToString();
        }
    }
}
