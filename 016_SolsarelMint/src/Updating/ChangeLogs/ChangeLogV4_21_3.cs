/*
 * Provides the release notes for 4.21.3 about tilt options and jog configuration for XR12
 * machines.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_21_3 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Runs once per type; the two items go between the start and end markers, four lines in
        /// all.
        /// </summary>
        static ChangeLogV4_21_3()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.21.3: ---");
            builder.AppendLine("    * Add tilt configuration options to xr12plus configuration.");
            builder.AppendLine("    * Add jog configuration for XR12 with W axis only");
            builder.AppendLine("--- End MINT 4.21.3 ---");
            changeText_ = builder.ToString();
        }
    }
}
