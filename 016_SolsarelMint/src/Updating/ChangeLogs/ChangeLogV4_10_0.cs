/*
 * Provides the release notes for 4.10.0, which cover dual-motor homing and configuration for
 * several gpio controllers.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_10_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Runs once per type, so every instance returns the same string; AppendLine ends each
        /// line, the closing marker included, with a newline.
        /// </summary>
        static ChangeLogV4_10_0()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.10.0: ---");
            builder.AppendLine("    * Dual motor axes homing");
            builder.AppendLine("    * Machine configuration extensions for multiple gpio controllers.");
            builder.AppendLine("--- End MINT 4.10.0 ---");
            changeText_ = builder.ToString();
        }
    }
}
