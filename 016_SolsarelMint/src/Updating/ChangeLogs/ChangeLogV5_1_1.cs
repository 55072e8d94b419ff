/*
 * Provides the release notes for 5.1.1 about remap arguments, converting probe cycles when
 * programs are imported, wizard text and preventing duplicate fault dialogs.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_1_1 : IChangeLogEntry
    {
        /// <summary>
        /// Readonly and static, so it is fixed after the static constructor runs and is the same
        /// for every instance.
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
        /// Builds the text once per type: four indented items between the start and end markers,
        /// six lines in all.
        /// </summary>
        static ChangeLogV5_1_1()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.1.1 ---");
            builder.AppendLine("    * Update remaps arguments for consistency across machine axis configurations");
            builder.AppendLine("    * Convert probe-cycle calls from older CAM posts when programs are imported");
            builder.AppendLine("    * Wizard text");
            builder.AppendLine("    * Prevent duplicate machine fault dialogs while an existing dialog is open");
            builder.AppendLine("--- End MINT 5.1.1 ---");

            changeText_ = builder.ToString();
        }
    }
}
