/*
 * Provides remote file operations over SFTP on top of an SSH.NET SftpClient. The client is created
 * by Connect and released by Disconnect or Dispose, and every operation runs through the shared
 * client_ field. Calls must come in the order construct, Connect, operations, then Disconnect or
 * Dispose. Operations other than Connect and Disconnect throw when no connected client exists.
 * Each public call passes through Measure, which times it and logs a debug entry. Measure adds a
 * warning when a call takes 2000 ms or more, and on failure it logs the exception and rethrows it.
 */
namespace Solsarel.Mint
{
    using Core.Files;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Renci.SshNet;
    using Serilog;

    // https://github.com/sshnet/SSH.NET
    public class SftpRemoteFileSystem : IRemoteFileSystem, IDisposable
    {
        public SftpRemoteFileSystem(ConnectionInfo sshConnectionInfo)
        {
            // A null ConnectionInfo is rejected immediately, so every later call can read Host
            // safely.
            remoteSshInfo_ = sshConnectionInfo ?? throw new ArgumentNullException(nameof(sshConnectionInfo));
        }

        public void Connect()
        {
            Measure("Connect", remoteSshInfo_.Host, () =>
            {
                // The `?.` check combined with `!= true` treats a null client the same as a
                // disconnected one, so a new client is built in both cases.
                if (client_?.IsConnected != true)
                {
                    client_ = new SftpClient(remoteSshInfo_);
                    client_.Connect();
                }
            });
        }

        /// <summary>
        /// Disconnects if needed, then disposes the client and clears the field so the next Connect
        /// builds a fresh one; with no client it does nothing.
        /// </summary>
        public void Disconnect()
        {
            Measure("Disconnect", remoteSshInfo_.Host, () =>
            {
                if (client_ != null)
                {
                    if (client_.IsConnected)
                    {
                        client_.Disconnect();
                    }

                    client_.Dispose();
                    client_ = null;
                }
            });
        }

        public void UploadFile(string localPath, string remotePath, DateTime lastUpdated)
        {
            Measure("UploadFile", remotePath, () =>
            {
                if (client_?.IsConnected != true)
                {
                    throw new Exception("SFTP connection not established");
                }

                using FileStream fs = File.OpenRead(localPath);

                // The final true argument allows an existing remote file to be overwritten. The
                // remote last-write time is then replaced with lastUpdated through a
                // read-modify-write of the file attributes.
                client_.UploadFile(fs, remotePath, true);
                var attribute = client_.GetAttributes(remotePath);
                attribute.LastWriteTime = lastUpdated;
                client_.SetAttributes(remotePath, attribute);
            }, () => File.Exists(localPath) ? new FileInfo(localPath).Length : 0);
        }


        public void DownloadFile(string remotePath, string localPath)
        {
            Measure("DownloadFile", remotePath, () =>
            {
                if (client_?.IsConnected != true)
                {
                    throw new Exception("SFTP connection not established");
                }

                // The file is deleted first because File.OpenWrite does not truncate; a shorter
                // download would otherwise leave old bytes at the end.
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }

                // The stream is closed before Measure calls the bytes provider, so the reported
                // length is the final local file size.
                using (FileStream fs = File.OpenWrite(localPath))
                {
                    client_.DownloadFile(remotePath, fs);
                }
            }, () => File.Exists(localPath) ? new FileInfo(localPath).Length : 0);
        }

        public void DeleteFile(string path)
        {
            Measure("DeleteFile", path, () =>
            {
                if (client_?.IsConnected != true)
                {
                    throw new Exception("SFTP connection not established");
                }

                client_.Delete(path);
            });
        }

        public void DeleteDirectory(string path)
        {
            Measure("DeleteDirectory", path, () =>
            {
                if (client_?.IsConnected != true)
                {
                    throw new Exception("SFTP connection not established");
                }

                client_.DeleteDirectory(path);
            });
        }

        public void CreateDirectory(string remotePath)
        {
            Measure("CreateDirectory", remotePath, () =>
            {
                if (client_?.IsConnected != true)
                {
                    throw new Exception("SFTP connection not established");
                }

                client_.CreateDirectory(remotePath);
            });
        }

        public IEnumerable<FileRepositoryNode> ListDirectory(string remotePath)
        {
            return Measure("ListDirectory", remotePath, () =>
            {
                if (client_?.IsConnected != true)
                {
                    throw new Exception("SFTP connection not established");
                }

                // Regular files become RepositoryFile entries with their UTC write time, and
                // directories become RepositoryDirectory entries. Other entry kinds map to null
                // and are filtered out. ToList forces the remote listing inside the timed block
                // and gives Measure a Count to report.
                return client_.ListDirectory(remotePath)
                    .Select(x =>
                    {
                        if (x.IsRegularFile)
                        {
                            return new RepositoryFile(x.FullName, remotePath, x.LastWriteTimeUtc) as FileRepositoryNode;
                        }

                        if (x.IsDirectory)
                        {
                            return new RepositoryDirectory(x.FullName, remotePath);
                        }

                        return null;
                    })
                    .Where(x => x != null)
                    .ToList();
            }, result => result.Count);
        }

        public bool Exists(string remotePath)
        {
            return Measure("Exists", remotePath, () =>
            {
                if (client_?.IsConnected != true)
                {
                    throw new Exception("SFTP connection not established");
                }

                return client_.Exists(remotePath);
            });
        }

        // ------------------------------------------------
        #region --- Helpers  ---
        private void Measure(string operation, string? path, Action action, Func<long>? bytesProvider = null)
        {
            // Adapts a void operation to the generic overload by returning a dummy true; the count
            // is always logged as 0.
            Measure(operation, path, () =>
            {
                action();
                return true;
            }, _ => 0, bytesProvider);
        }

        private T Measure<T>(string operation, string? path, Func<T> action, Func<T, int>? countProvider = null, Func<long>? bytesProvider = null)
        {
            // Elapsed time includes any exception thrown by the action, because the failure branch
            // also stops and logs the stopwatch.
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                T result = action();
                stopwatch.Stop();

                // Both providers run only after success and after the action, so bytes reflect the
                // file as it stands afterwards.
                int? count = countProvider?.Invoke(result);
                long? bytes = bytesProvider?.Invoke();
                log_.Debug("SFTP operation completed Operation={Operation} Path={Path} ElapsedMs={ElapsedMs} Count={Count} Bytes={Bytes}",
                    operation, path, stopwatch.ElapsedMilliseconds, count, bytes);

                // The limit is inclusive: a call taking exactly 2000 ms gets both the debug entry
                // and the warning.
                if (stopwatch.ElapsedMilliseconds >= SlowOperationMs)
                {
                    log_.Warning("SFTP operation slow Operation={Operation} Path={Path} ElapsedMs={ElapsedMs} Count={Count} Bytes={Bytes}",
                        operation, path, stopwatch.ElapsedMilliseconds, count, bytes);
                }

                return result;
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                log_.Warning(ex, "SFTP operation failed Operation={Operation} Path={Path} ElapsedMs={ElapsedMs}",
                    operation, path, stopwatch.ElapsedMilliseconds);
                // Rethrows with the original stack; count and bytes are not logged for failures.
                throw;
            }
        }
        #endregion

        // ------------------------------------------------
        #region --- Static / Const  ---

        private const int SlowOperationMs = 2000;
        /// <summary>
        /// One static logger tagged with this type's context, shared by all instances.
        /// </summary>
        private static readonly ILogger log_ = Log.ForContext<SftpRemoteFileSystem>();
        #endregion

        // ------------------------------------------------
        #region --- Data Members  ---
        private readonly ConnectionInfo remoteSshInfo_;
        /// <summary>
        /// Null before Connect and after Disconnect; the nullable annotation reflects both states.
        /// </summary>
        private SftpClient? client_;
        #endregion

        // ------------------------------------------------
        #region ---  IDisposable Support ---

        public void Dispose()
        {
            // After the first call, disposed_ makes any further Dispose a no-op.
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    // Disposes the client only when called from Dispose rather than finalization;
                    // client_ itself is left assigned.
                    client_?.Dispose();
                }

                disposed_ = true;
            }
        }
        private bool disposed_;
        #endregion
    }
}
