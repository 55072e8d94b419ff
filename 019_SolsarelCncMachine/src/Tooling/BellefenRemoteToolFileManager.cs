using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Core.Files;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Solsarel.Cnc.Machine.Tooling
{
    /// <summary>
    /// A file manager that manages a file that instructs Bellefen Linuxcnc to update it's tool file
    /// from the list of tool offsets matching the tool offsets of the controller.
    /// </summary>
    public class BellefenRemoteToolFileManager : IRemoteSyncListener
    {
        /// <summary>
        /// A strategy for storing and reloading tool offsets.
        /// </summary>
        private readonly IIndexedOffsetProvider<ToolOffset> toolOffsetProvider_;

        /// <summary>
        /// A tool changer controller, that is used to determine the active tool.
        /// </summary>
        private readonly ToolChangerController toolChangerController_;

        /// <summary>
        /// Gets the path to the file on the repository server
        /// that is pushed/pulled in order to send this data.
        /// </summary>
        public string RepositoryFilePath { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BellefenRemoteToolFileManager"/> class.
        /// </summary>
        /// <param name="toolOffsetProvider">The object providing the tool offsets.</param>
        /// <param name="toolChangerController">The tool changer controller, used to determine the active tool.</param>
        /// <param name="repositoryFilePath">The path to the reposiotry file.</param>
        public BellefenRemoteToolFileManager(
            IIndexedOffsetProvider<ToolOffset> toolOffsetProvider,
            ToolChangerController toolChangerController,
            string repositoryFilePath)
        {
            // Both dependencies are checked once here, so SyncToSend can use them without null
            // checks.
            toolOffsetProvider_ = toolOffsetProvider ?? throw new ArgumentNullException(nameof(toolOffsetProvider));
            toolChangerController_ = toolChangerController ?? throw new ArgumentNullException(nameof(toolChangerController));
            // An empty path is rejected as well as null, though both raise ArgumentNullException.
            if (string.IsNullOrEmpty(repositoryFilePath))
            {
                throw new ArgumentNullException(nameof(repositoryFilePath));
            }
            RepositoryFilePath = repositoryFilePath;
        }

        /// <summary>
        /// Gets the string for the given value.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <returns>The string.</returns>
        private static string GetFormattedValue(double value)
        {
            // Fixed six decimals with the invariant culture, so the decimal point is always '.'
            // whatever the user's locale. For example 1.5 gives "1.500000" and -0.25 gives
            // "-0.250000". Positive values carry no '+' sign.
            return value.ToString("F6", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Synchronizes from this object to the repository.
        /// </summary>
        public void SyncToSend()
        {
            // The required .tbl format of tool entries looks like:
            // ;
            // T1 P1 X+# Y+# Z+# A+# B+# C+# U+# V+# W+# D+#;DESC
            var builder = new StringBuilder();
            // The file always starts with a lone ";" line, even when there are no offsets.
            builder.Append(";\n");
            foreach (var offset in toolOffsetProvider_.Offsets.Items)
            {
                // The active tool gets pocket 0, others their pocket, or their index when no pocket is set
                int toolnum = (toolChangerController_.ActiveToolNumber == offset.Index) ? 0 :
                    (offset.Pocket == 0 ? offset.Index : offset.Pocket);
                builder.Append(string.Format("T{0} P{1} ",
                    offset.Index, toolnum));
                // All nine axis letters X through W are written in AxisNames order. Position must
                // therefore have at least nine components, where index i belongs to AxisNames[i].
                for (int index = 0; index < MachineStrings.AxisNames.Length; ++index)
                {
                    double axisOffset = offset.Offset.Position[index];
                    builder.Append(MachineStrings.AxisNames[index] + GetFormattedValue(axisOffset) + " ");
                }
                // Diameter is dereferenced without a null check, so every offset written here
                // needs a diameter.
                builder.Append("D" + GetFormattedValue(offset.Diameter.Value));
                // A null description concatenates as empty text, leaving a bare ";" before the
                // newline.
                builder.Append(";" + offset.Description + "\n");
            }
            var newContents = builder.ToString();
            // The comparison is exact string equality. Any difference, even in whitespace, causes
            // a rewrite; an identical file is left untouched.
            if (File.Exists(RepositoryFilePath))
            {
                // Only write the file if it's different.
                string originalData = File.ReadAllText(RepositoryFilePath);
                if (newContents == originalData)
                {
                    return;
                }
            }
            // Encoding.UTF8 writes a byte-order mark. File.ReadAllText strips it on reading, so
            // the equality check above still matches unchanged content.
            File.WriteAllText(RepositoryFilePath, newContents, Encoding.UTF8);
        }

        /// <summary>
        /// Synchronizes from the repository to this object.
        /// </summary>
        public void SyncFromReceived()
        {
            // No-op, we don't have a need at this time
        }
    }
}
