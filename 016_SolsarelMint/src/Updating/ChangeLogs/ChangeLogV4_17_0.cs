/*
 * Provides the release notes for 4.17.0, with tilt head support and a fix for consumable selection
 * on load.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_17_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Builds the text once for the type: a header marker, two indented items and an end
        /// marker.
        /// </summary>
        static ChangeLogV4_17_0()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.17.0: ---");
            builder.AppendLine("    * Enable TILT Head Support");
            builder.AppendLine("    * BugFix: Correct consumable selection from NGC on load");
            builder.AppendLine("--- End MINT 4.17.0 ---");
            changeText_ = builder.ToString();
        }
    }
}
