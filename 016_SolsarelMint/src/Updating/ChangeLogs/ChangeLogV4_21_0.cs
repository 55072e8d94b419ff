/*
 * Provides the single release note for 4.21.0 about improvements to W axis operation.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_21_0 : IChangeLogEntry
    {
        /// <summary>
        /// Written only by the static constructor, so every instance shares the same text.
        /// </summary>
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        static ChangeLogV4_21_0()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.21.0: ---");
            builder.AppendLine("    * W Axis Operational Improvements");
            builder.AppendLine("--- End MINT 4.21.0 ---");
            changeText_ = builder.ToString();
        }
    }
}
