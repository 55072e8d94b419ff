/*
 * Provides the single release note for 5.5.0 about the W-axis feed calculation in corner cases.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_5_0 : IChangeLogEntry
    {
        /// <summary>
        /// Readonly, so it is written only by the static constructor and shared by every instance.
        /// </summary>
        private static readonly string changeText_;

        public string ChangeText
        {
            get
            {
                return changeText_;
            }
        }

        /// <summary>
        /// Builds three lines once per type: header, one item and end marker.
        /// </summary>
        static ChangeLogV5_5_0()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.5.0 ---");
            builder.AppendLine("    * Correct W-axis feed calculation in corner cases");
            builder.AppendLine("--- End MINT 5.5.0 ---");

            changeText_ = builder.ToString();
        }
    }
}
