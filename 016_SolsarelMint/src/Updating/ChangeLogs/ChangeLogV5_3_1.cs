/*
 * Provides the single release note for 5.3.1 about hiding development-only options from machine
 * setup.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_3_1 : IChangeLogEntry
    {
        /// <summary>
        /// Readonly, so only the static constructor can assign it; every instance shares it.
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
        static ChangeLogV5_3_1()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.3.1 ---");
            builder.AppendLine("    * Hide development-only options from machine setup");
            builder.AppendLine("--- End MINT 5.3.1 ---");

            changeText_ = builder.ToString();
        }
    }
}
