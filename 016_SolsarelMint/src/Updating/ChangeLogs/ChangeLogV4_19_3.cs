/*
 * Provides the release notes for 4.19.3 about probing routines and an XR6 brake pin setting.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_19_3 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Builds the text once for the type: a header, two indented items and an end marker, each
        /// ending in a newline.
        /// </summary>
        static ChangeLogV4_19_3()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.19.3: ---");
            builder.AppendLine("    * Remove skip probe from probing routines");
            builder.AppendLine("    * Correct XR6 rotary brake configuration pin");
            builder.AppendLine("--- End MINT 4.19.3 ---");
            changeText_ = builder.ToString();
        }
    }
}
