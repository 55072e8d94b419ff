/*
 * Provides the single release note for 4.19.2 about an interpreter fix for reserved keywords used
 * as arguments.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_19_2 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Runs once per type; the item line is indented to match the other entries.
        /// </summary>
        static ChangeLogV4_19_2()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.19.2: ---");
            builder.AppendLine("    * Fix interpreter using reserved keyword as an argument");
            builder.AppendLine("--- End MINT 4.19.2 ---");
            changeText_ = builder.ToString();
        }
    }
}
