using System;
using System.IO;
using System.Security.Cryptography;

namespace Bellefen.Core
{
    /// <summary>
    /// A file as the controller's file service names it. The name of a local file's item carries
    /// the start of its content hash ("machine-ec-1a2b3c4d5e6f.xml"), so a remote file with the same
    /// name holds the same content.
    /// </summary>
    public class RemoteFileItem
    {
        public RemoteFileItem(string id)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
        }

        public string Id { get; }

        public static RemoteFileItem FromLocalFile(FileInfo file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            string hash = "missing";
            if (file.Exists)
            {
                using var stream = file.OpenRead();
                hash = Convert.ToHexString(SHA256.HashData(stream)).Substring(0, 12).ToLowerInvariant();
            }

            return new RemoteFileItem(Path.GetFileNameWithoutExtension(file.Name) + "-" + hash + file.Extension);
        }

        public override string ToString() => Id;
    }
}
