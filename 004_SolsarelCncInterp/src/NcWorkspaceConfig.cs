namespace Solsarel.Cnc.Interp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Where a workspace keeps program files locally and on the controller, and the names of the
    /// system NC files that programs must not replace.
    /// </summary>
    public class NcWorkspaceConfig
    {
        public NcWorkspaceConfig(string ncRepositoryDirectory, string remoteNcDirectory, IEnumerable<string> systemNcFilePaths)
        {
            this.NcRepositoryDirectory = ncRepositoryDirectory ?? throw new ArgumentNullException(nameof(ncRepositoryDirectory));
            this.RemoteNcDirectory = remoteNcDirectory ?? throw new ArgumentNullException(nameof(remoteNcDirectory));
            this.SystemNcFileNames = (systemNcFilePaths ?? Enumerable.Empty<string>())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => Path.GetFileName(x.Replace('\\', '/')))
                .ToList();
        }

        public string NcRepositoryDirectory { get; }

        public string RemoteNcDirectory { get; }

        public IReadOnlyList<string> SystemNcFileNames { get; }
    }
}
