/*
 * Provides the single release note for 4.18.1 about the longer XR12 platform length.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_18_1 : IChangeLogEntry
    {
        /// <summary>
        /// Written only by the static constructor, so every instance reads the same text.
        /// </summary>
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        static ChangeLogV4_18_1()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.18.1: ---");
            builder.AppendLine("    * Extend maximum length of XR12 platforms");
            builder.AppendLine("--- End MINT 4.18.1 ---");
            changeText_ = builder.ToString();
        }
    }
}
