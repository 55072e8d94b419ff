/*
 * Provides the single release note for 4.21.1 about leaving out W axis commands in wizards.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_21_1 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Builds the three lines once for the type, the first time it is used.
        /// </summary>
        static ChangeLogV4_21_1()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.21.1: ---");
            builder.AppendLine("    * Do not output W axis commands in wizards if not required");
            builder.AppendLine("--- End MINT 4.21.1 ---");
            changeText_ = builder.ToString();
        }
    }
}
