/*
 * Provides the release notes for 5.3.0 about attachment return moves, an EtherCAT bus viewer and
 * carrying saved attachment offsets over from 4.x.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_3_0 : IChangeLogEntry
    {
        /// <summary>
        /// Readonly and static, so it is set once and every instance reads the same text.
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
        /// Runs once before first use and builds five lines, three indented items between the
        /// markers.
        /// </summary>
        static ChangeLogV5_3_0()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.3.0 ---");
            builder.AppendLine("    * Correct attachment return moves on machines with adjusted travel limits");
            builder.AppendLine("    * Add an EtherCAT bus viewer");
            builder.AppendLine("    * Map saved attachment offsets when upgrading from MINT 4.x");
            builder.AppendLine("--- End MINT 5.3.0 ---");

            changeText_ = builder.ToString();
        }
    }
}
