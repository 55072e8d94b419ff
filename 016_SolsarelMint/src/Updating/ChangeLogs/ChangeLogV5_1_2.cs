/*
 * Provides the single release note for 5.1.2 about NC display when a tool model resource is
 * missing.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_1_2 : IChangeLogEntry
    {
        /// <summary>
        /// Readonly, so it can only be set by the static constructor, which runs before any
        /// instance exists.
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
        /// Builds three lines once for the type.
        /// </summary>
        static ChangeLogV5_1_2()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.1.2 ---");
            builder.AppendLine("    * Prevent NC display failures when a tool model resource is unavailable");
            builder.AppendLine("--- End MINT 5.1.2 ---");

            changeText_ = builder.ToString();
        }
    }
}
