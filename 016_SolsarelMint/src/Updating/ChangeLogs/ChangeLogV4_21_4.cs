/*
 * Provides the single release note for 4.21.4 about restart generation with the W axis.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_21_4 : IChangeLogEntry
    {
        /// <summary>
        /// Assigned only in the static constructor, so all instances return the same string.
        /// </summary>
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        static ChangeLogV4_21_4()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.21.4: ---");
            builder.AppendLine("    * Restart generation improvements when using W axis.");
            builder.AppendLine("--- End MINT 4.21.4 ---");
            changeText_ = builder.ToString();
        }
    }
}
