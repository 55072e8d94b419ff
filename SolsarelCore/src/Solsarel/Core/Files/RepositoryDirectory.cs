/*
 * Marks a node as a directory; ListRemote recurses into nodes of this type.
 */
namespace Solsarel.Core.Files
{
    /// <summary>A directory of a repository.</summary>
    public class RepositoryDirectory : FileRepositoryNode
    {
        public RepositoryDirectory(string path, string parentPath)
            : base(path, parentPath)
        {
        }
    }
}
