namespace Solsarel.Core.Files
{
    /// <summary>An entry of a repository: a file or a directory, by its full path and its parent's.</summary>
    public abstract class FileRepositoryNode
    {
        protected FileRepositoryNode(string path, string parentPath)
        {
            Path = path;
            ParentPath = parentPath;
        }

        /// <summary>Full path of the entry (forward slashes on the controller).</summary>
        public string Path { get; }

        public string ParentPath { get; }

        /// <summary>The last part of the path.</summary>
        public string Name
        {
            get
            {
                var trimmed = (Path ?? string.Empty).Replace('\\', '/').TrimEnd('/');
                int slash = trimmed.LastIndexOf('/');
                return slash >= 0 ? trimmed.Substring(slash + 1) : trimmed;
            }
        }

        public override string ToString() => Path;
    }
}
