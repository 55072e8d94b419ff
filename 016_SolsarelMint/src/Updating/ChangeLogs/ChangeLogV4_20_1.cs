/*
 * Provides the single release note for 4.20.1 about the feed word during restart.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_20_1 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Builds the text once per type, so every instance returns the same string.
        /// </summary>
        static ChangeLogV4_20_1()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.20.1: ---");

            builder.AppendLine("    * Force feed word when changing feed mode in restart.");

            builder.AppendLine("--- End MINT 4.20.1 ---");
            changeText_ = builder.ToString();
        }
    }
}
