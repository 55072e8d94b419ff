/*
 * Provides the release notes for 5.2.0 about EtherCAT warning reset, probing and work offsets,
 * keyboard jogging, toolpath display and startup diagnostics.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_2_0 : IChangeLogEntry
    {
        /// <summary>
        /// Readonly and assigned only in the static constructor, so ChangeText returns the same
        /// string from every instance and never null.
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
        /// Runs once per type and joins seven lines, a header, five indented items and an end
        /// marker, each ending in the newline added by AppendLine.
        /// </summary>
        static ChangeLogV5_2_0()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.2.0 ---");
            builder.AppendLine("    * Correct EtherCAT warning reset behavior");
            builder.AppendLine("    * Improve probing and work-offset handling");
            builder.AppendLine("    * Improve keyboard jogging and program control");
            builder.AppendLine("    * Improve toolpath selection and display");
            builder.AppendLine("    * Improve startup troubleshooting diagnostics");
            builder.AppendLine("--- End MINT 5.2.0 ---");

            changeText_ = builder.ToString();
        }
    }
}
