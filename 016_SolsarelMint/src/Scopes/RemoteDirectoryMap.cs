namespace Solsarel.Mint.Scopes
{
    /// <summary>
    /// One local directory mirrored with a controller directory, and the ways its changes travel.
    /// </summary>
    public class RemoteDirectoryMap
    {
        public const string NcFilesType = "task-nc-files";

        public RemoteDirectoryMap(RemoteDirectoryConfigMap configMap, bool localToRemote, bool remoteToLocal)
        {
            ConfigMap = configMap;
            LocalToRemote = localToRemote;
            RemoteToLocal = remoteToLocal;
        }

        public RemoteDirectoryConfigMap ConfigMap { get; }

        public bool LocalToRemote { get; }

        public bool RemoteToLocal { get; }
    }

    /// <summary>
    /// What a mirrored directory holds and where it is on each side.
    /// </summary>
    public class RemoteDirectoryConfigMap
    {
        public RemoteDirectoryConfigMap(string fileType, string localDirectory, string remoteDirectory)
        {
            FileType = fileType;
            LocalDirectory = localDirectory;
            RemoteDirectory = remoteDirectory;
        }

        public string FileType { get; }

        public string LocalDirectory { get; }

        public string RemoteDirectory { get; }
    }
}
