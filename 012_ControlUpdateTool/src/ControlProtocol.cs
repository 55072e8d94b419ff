/*
 * Describes one remote control command and provides an SFTP-backed remote file system.
 * ControlSshCommand carries the settings for a step (message, shell text, sleep, disconnect and
 * connection flags) plus Output, Success and Response, which the executing handler fills in.
 * SftpRemoteFileSystem wraps one SftpClient built from a given ConnectionInfo. Connect must be
 * called before any file operation, each of which throws when there is no connected client, and
 * Disconnect or Dispose releases that client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Core.Reactive;
using Renci.SshNet;

namespace ControlUpdateTool {
    /// <summary>
    /// Every member except the three result members is fixed at construction; Output, Success and
    /// Response are written while the command executes and read afterwards.
    /// </summary>
    public class ControlSshCommand {
        public bool StayConnected { get; }
        public string ActionMessage { get; }
        public string Command { get; }
        public bool CausesDisconnect { get; }
        public bool Sleep { get; }
        public int SleepMs { get; }
        public bool Subsystem { get; }

        public List<string> Output { get; } = new List<string>();
        public bool Success { get; set; }
        public string Response { get; set; }

        /// <summary>
        /// The defaults describe a plain shell command: no pause, the connection kept open, and no
        /// disconnect expected.
        /// </summary>
        public ControlSshCommand(
            string actionMessage, string command,
            bool sleep = false, int sleepMs = 0, bool causesDisconnect = false, bool stayConnected = true, bool subsystem = false
        ) {
            ActionMessage = actionMessage;
            Command = command;
            CausesDisconnect = causesDisconnect;
            StayConnected = stayConnected;
            Sleep = sleep;
            SleepMs = sleepMs;
            Subsystem = subsystem;
        }
    }

    public class SftpRemoteFileSystem : IRemoteFileSystem, IDisposable {
        private readonly ConnectionInfo remoteSshInfo_;

        private SftpClient client_;

        private bool disposed_;

        public SftpRemoteFileSystem(ConnectionInfo sshConnectionInfo) {
            remoteSshInfo_ = sshConnectionInfo ?? throw new ArgumentNullException(nameof(sshConnectionInfo));
        }

        public void Connect() {
            // An existing connected client is reused; otherwise a new client replaces client_, so
            // calling Connect twice opens only one session.
            if (client_?.IsConnected != true) {
                client_ = new SftpClient(remoteSshInfo_);
                client_.Connect();
            }
        }

        public void Disconnect() {
            if (client_ != null) {
                if (client_.IsConnected) client_.Disconnect();
                client_.Dispose();
                client_ = null;
            }
        }

        /// <summary>
        /// Overwrites any existing remote file, then sets its modification time to lastUpdated
        /// instead of the upload time, so remote timestamps follow the local source.
        /// </summary>
        public void UploadFile(string localPath, string remotePath, DateTime lastUpdated) {
            if (client_?.IsConnected != true) {
                throw new Exception("SFTP connection not established");
            }

            using (var inputStream = File.OpenRead(localPath)) {
                client_.UploadFile(inputStream, remotePath, true);
                var attributes = client_.GetAttributes(remotePath);
                attributes.LastWriteTime = lastUpdated;
                client_.SetAttributes(remotePath, attributes);
            }
        }

        public void DownloadFile(string remotePath, string localPath) {
            if (client_?.IsConnected != true) {
                throw new Exception("SFTP connection not established");
            }

            // File.OpenWrite does not truncate, so an older, longer local file would keep trailing
            // bytes past the downloaded content; deleting it first avoids that.
            if (File.Exists(localPath)) File.Delete(localPath);
            using (var file = File.OpenWrite(localPath)) client_.DownloadFile(remotePath, file);
        }

        public void DeleteFile(string path) {
            if (client_?.IsConnected != true) {
                throw new Exception("SFTP connection not established");
            }

            client_.Delete(path);
        }

        public void DeleteDirectory(string path) {
            if (client_?.IsConnected != true) {
                throw new Exception("SFTP connection not established");
            }

            client_.DeleteDirectory(path);
        }

        public void CreateDirectory(string remotePath) {
            if (client_?.IsConnected != true) {
                throw new Exception("SFTP connection not established");
            }

            client_.CreateDirectory(remotePath);
        }

        /// <summary>
        /// Only regular files and directories become nodes; other entry kinds map to null and are
        /// filtered out. The Select/Where projection is deferred, so the nodes are built when the
        /// caller enumerates the result.
        /// </summary>
        public IEnumerable<FileRepositoryNode> ListDirectory(string remotePath) {
            if (client_?.IsConnected != true) {
                throw new Exception("SFTP connection not established");
            }

            return client_.ListDirectory(remotePath)
                .Select(
                    x => {
                        FileRepositoryNode node = null;
                        if (x.IsRegularFile) {
                            node = new RepositoryFile(x.FullName, remotePath, x.LastWriteTimeUtc);
                        }
                        else if (x.IsDirectory) {
                            node = new RepositoryDirectory(x.FullName, remotePath);
                        }

                        return node;
                    }
                )
                .Where(x => x != null);
        }

        public bool Exists(string remotePath) {
            if (client_?.IsConnected != true) {
                throw new Exception("SFTP connection not established");
            }

            return client_.Exists(remotePath);
        }

        #region IDisposable Support
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the client without calling Disconnect first; the flag turns repeat calls into
        /// no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed_) {
                if (disposing) {
                    client_?.Dispose();
                }
                disposed_ = true;
            }
        }
        #endregion
    }
}
