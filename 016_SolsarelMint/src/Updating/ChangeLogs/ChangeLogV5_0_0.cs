/*
 * Provides the release notes for 5.0.0, four short headings for the main areas of that release.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_0_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Runs once before the type is first used, so every instance shares this text; the four
        /// items sit between the start and end markers, six lines in all.
        /// </summary>
        static ChangeLogV5_0_0()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.0.0 ---");
            builder.AppendLine("    * Major UX");
            builder.AppendLine("    * Probing");
            builder.AppendLine("    * Option Systems");
            builder.AppendLine("    * Maintenance inspection helpers");
            builder.AppendLine("--- End MINT 5.0.0 ---");

            changeText_ = builder.ToString();
        }
    }
}
