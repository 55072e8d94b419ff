/*
 * Provides the release notes for 4.30.0 about spindle reporting, spindle attachment modes,
 * skipping tool change prompts and XR12 tilt head settings.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV4_30_0 : IChangeLogEntry
    {
        private static string changeText_;
        public string ChangeText { get { return changeText_; } }

        /// <summary>
        /// Builds the text once for the type: four indented items between the start and end
        /// markers, six lines in all, each ending in a newline from AppendLine.
        /// </summary>
        static ChangeLogV4_30_0()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--- Changes for MINT 4.30.0: ---");
            builder.AppendLine("    * Spindle error and limit reporting improvements.");
            builder.AppendLine("    * Spindle attachment can be operated as attachment or individual tools.");
            builder.AppendLine("    * Spindle tool changer configuration that allows skipping tool change prompts automatically.");
            builder.AppendLine("    * XR12 Tilt head configuration updates.");
            builder.AppendLine("--- End MINT 4.30.0 ---");
            changeText_ = builder.ToString();
        }
    }
}
