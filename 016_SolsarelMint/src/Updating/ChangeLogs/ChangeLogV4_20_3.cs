/*
 * Provides the release notes for 4.20.3 about torch and spindle attachment offsets and the XR12
 * tilt head configuration.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_20_3 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Runs once per type and joins the header, three indented items and the end marker, five
        /// lines that each end in a newline.
        /// </summary>
        static ChangeLogV4_20_3()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.20.3: ---");
            builder.AppendLine("    * Allow setting an offset for the plasma torch attachment.");
            builder.AppendLine("    * Create spindle attachment to assign T1-T39 XY offset simultaneously.");
            builder.AppendLine("    * Update XR12 tilt head configuration.");
            builder.AppendLine("--- End MINT 4.20.3 ---");
            changeText_ = builder.ToString();
        }
    }
}
