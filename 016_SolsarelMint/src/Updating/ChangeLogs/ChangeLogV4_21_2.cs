/*
 * Provides the single release note for 4.21.2 about the W axis reference position taken from
 * settings.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_21_2 : IChangeLogEntry
    {
        /// <summary>
        /// Set once by the static constructor before any instance can read it.
        /// </summary>
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        static ChangeLogV4_21_2()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.21.2: ---");
            builder.AppendLine("    * W axis reference position updates from settings correctly.");
            builder.AppendLine("--- End MINT 4.21.2 ---");
            changeText_ = builder.ToString();
        }
    }
}
