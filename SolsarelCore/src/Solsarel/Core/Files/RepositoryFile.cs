using System;

namespace Solsarel.Core.Files
{
    /// <summary>A file of a repository with its last write time (UTC).</summary>
    public class RepositoryFile : FileRepositoryNode
    {
        public RepositoryFile(string path, string parentPath, DateTime lastWriteTimeUtc)
            : base(path, parentPath)
        {
            LastWriteTimeUtc = lastWriteTimeUtc;
        }

        public DateTime LastWriteTimeUtc { get; }
    }
}
