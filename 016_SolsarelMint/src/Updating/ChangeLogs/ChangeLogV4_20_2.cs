/*
 * Provides the release notes for 4.20.2, two fixes for probing and for restarting routing
 * programs.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_20_2 : IChangeLogEntry
    {
        /// <summary>
        /// Assigned only in the static constructor, which runs before any instance exists, so reads
        /// through ChangeText are never null.
        /// </summary>
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        static ChangeLogV4_20_2()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.20.2: ---");

            builder.AppendLine("    * Probe routine undefined variable fix.");
            builder.AppendLine("    * Fix feed word when restarting routing programs.");

            builder.AppendLine("--- End MINT 4.20.2 ---");
            changeText_ = builder.ToString();
        }
    }
}
