using Solsarel.Cnc.Interp;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Solsarel.Cnc.Machine.Parameters
{
    /// <summary>
    /// A file manager to sync
    /// numbered parameters to and from Machinekit.
    /// </summary>
    public class BellefenNcParameterFileManager : IRemoteSyncListener
    {
        /// <summary>
        /// The parameter provider.
        /// </summary>
        private readonly INcParameterProvider parameterProvider_;

        /// <summary>
        /// Command handler, something which processes number parameters send messages.
        /// </summary>
        private readonly ICommandHandler<NcParameterCommand> command_;

        /// <summary>
        /// The path of the file that will serve as the repository for Machinekit.
        /// </summary>
        public string RepositoryFilePath { get; }

        /// <summary>
        /// Reads and writes the shared parameter file at RepositoryFilePath; a blank path is
        /// rejected here.
        /// </summary>
        public BellefenNcParameterFileManager(
            INcParameterProvider parameterProvider,
            ICommandHandler<NcParameterCommand> command,
            string repositoryFilePath)
        {
            parameterProvider_ = parameterProvider ?? throw new ArgumentNullException(nameof(parameterProvider));
            command_ = command ?? throw new ArgumentNullException(nameof(command));

            // File paths
            if (string.IsNullOrWhiteSpace(repositoryFilePath))
            {
                throw new ArgumentNullException(nameof(repositoryFilePath));
            }

            RepositoryFilePath = repositoryFilePath;
        } // method

        /// <summary>
        /// Takes all the temporary variable numbers visible from the
        /// user interface and saves them to a file from where Machinekit 
        /// reads.
        /// </summary>
        public void SyncToSend()
        {
            // Never true after the constructor check, which rejects null, empty and whitespace
            // paths.
            if (string.IsNullOrEmpty(RepositoryFilePath))
            {
                return;
            }

            // No effort has been made to preserve comments.
            var sb = new StringBuilder();
            // Negative addresses are skipped and the rest are sorted, so equal parameter sets
            // always produce identical text.
            foreach (var np in parameterProvider_.NumberedParameters.Items.Where(x => x.Address >= 0)
                .OrderBy(x => x.Address))
            {
                // Invariant culture with six decimals gives lines like "5220\t1.000000" followed
                // by a newline.
                sb.Append(FormattableString.Invariant($"{np.Address}\t{np.Value:F6}\n"));
            } // foreach

            var fileContent = sb.ToString();
            // Skipping the write when the content is unchanged leaves the file untouched, so
            // readers watching it are not triggered.
            if (File.Exists(RepositoryFilePath) && 
                File.ReadAllText(RepositoryFilePath) == fileContent)
            {
                // The file is identical to the one we are about to save. So, don't!
                return;
            }

            File.WriteAllText(RepositoryFilePath, fileContent, Encoding.UTF8);
        } // method

        /// <summary>
        /// Takes from the Machinekit file and updates them in the user interface.
        /// </summary>
        public void SyncFromReceived()
        {
            if (File.Exists(RepositoryFilePath))
            {
                var fileContent = File.ReadAllText(RepositoryFilePath);
                if (string.IsNullOrEmpty(fileContent))
                {
                    return;
                }

                // Only '\n' is split on; a trailing '\r' stays on the value and parsing that field
                // with NumberStyles.Any fails.
                var lines = fileContent.Split('\n');
                var parameters = new List<NcParameter>();
                foreach (var l in lines)
                {
                    var parts = l.Split('\t');
                    // Lines with fewer than two fields or unparsable numbers, including the empty
                    // last line, are dropped silently.
                    if (parts.Length >= 2)
                    {
                        if (int.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out int addr)
                            && double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
                        {
                            parameters.Add(new NcParameter(addr, value, null));
                        } // if
                    } // if
                } // foreach

                // Send the updated parameter set.
                command_.Execute(new NcParameterCommand(parameters));
            } // if
        } // method

    } // class
} // namespace
