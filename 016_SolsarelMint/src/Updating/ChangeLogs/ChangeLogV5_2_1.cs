/*
 * Provides the release notes for 5.2.1, two corrections to XR12 setups without drills and to saved
 * axis settings when machine options change.
 */
using System.Text;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogV5_2_1 : IChangeLogEntry
    {
        /// <summary>
        /// Readonly, so it is written only by the static constructor and shared by all instances.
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
        /// Builds four lines once per type: header, two items and end marker.
        /// </summary>
        static ChangeLogV5_2_1()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("--- Changes for MINT 5.2.1 ---");
            builder.AppendLine("    * Correct XR12 configuration for machines without drills");
            builder.AppendLine("    * Correct loading of saved axis settings when machine options change");
            builder.AppendLine("--- End MINT 5.2.1 ---");

            changeText_ = builder.ToString();
        }
    }
}
