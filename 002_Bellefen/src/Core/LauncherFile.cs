namespace Bellefen.Core
{
    /// <summary>
    /// A file sent with a launcher, such as its picture: name and content.
    /// </summary>
    public class LauncherFile
    {
        public LauncherFile(string name, byte[] content)
        {
            Name = name;
            BlobBytes = content;
        }

        public string Name { get; }

        public byte[] BlobBytes { get; }
    }
}
