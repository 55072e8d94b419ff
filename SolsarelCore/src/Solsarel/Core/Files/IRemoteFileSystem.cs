using System;
using System.Collections.Generic;

namespace Solsarel.Core.Files
{
    /// <summary>
    /// The controller's file system as the repository sees it (SFTP on a machine, a local folder
    /// in the shim). Paths on it use forward slashes.
    /// </summary>
    public interface IRemoteFileSystem
    {
        void Connect();

        void Disconnect();

        /// <summary>Copies the local file to the remote path and gives it the last write time.</summary>
        void UploadFile(string localPath, string remotePath, DateTime lastUpdated);

        void DownloadFile(string remotePath, string localPath);

        void DeleteFile(string path);

        void DeleteDirectory(string path);

        void CreateDirectory(string remotePath);

        /// <summary>The files and directories directly inside the remote directory.</summary>
        IEnumerable<FileRepositoryNode> ListDirectory(string remotePath);

        bool Exists(string remotePath);
    }
}
