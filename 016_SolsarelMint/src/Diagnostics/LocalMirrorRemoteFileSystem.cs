/*
 * Serves the remote file-system interface from a local folder that mirrors a remote root,
 * translating each remote path into a path under the local root and back. Every public operation
 * runs through Measure, which times it and logs a debug entry with an optional item count and byte
 * size. Measure adds a warning at 2000 ms or more, and logs then rethrows any failure. Connect and
 * Disconnect do nothing because no connection is held, and the local root is created in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Solsarel.Core.Files;

namespace Solsarel.Mint.Diagnostics
{
    internal sealed class LocalMirrorRemoteFileSystem : IRemoteFileSystem
    {
        private static readonly Serilog.ILogger log_ = Serilog.Log.ForContext<LocalMirrorRemoteFileSystem>();
        private const int SlowOperationMs = 2000;
        private readonly string localRemoteRoot_;
        private readonly string remoteRoot_;

        /// <summary>
        /// Both roots are required. Creating the local root up front lets listings and existence
        /// checks run against an empty mirror.
        /// </summary>
        public LocalMirrorRemoteFileSystem(string localRemoteRoot, string remoteRoot)
        {
            localRemoteRoot_ = localRemoteRoot ?? throw new ArgumentNullException(nameof(localRemoteRoot));
            remoteRoot_ = remoteRoot ?? throw new ArgumentNullException(nameof(remoteRoot));
            Directory.CreateDirectory(localRemoteRoot_);
        }

        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        /// <summary>
        /// A missing file is treated as already deleted, not as an error.
        /// </summary>
        public void DeleteFile(string path)
        {
            Measure("DeleteFile", path, () =>
            {
                string localPath = ToLocalPath(path);
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }
            });
        }

        public void DeleteDirectory(string path)
        {
            Measure("DeleteDirectory", path, () =>
            {
                string localPath = ToLocalPath(path);
                if (Directory.Exists(localPath))
                {
                    // The recursive delete removes everything beneath; a missing directory is a
                    // no-op.
                    Directory.Delete(localPath, recursive: true);
                }
            });
        }

        /// <summary>
        /// Parent folders are created first and any existing copy is overwritten. The copy's write
        /// time is set to lastUpdated as UTC, so ListDirectory later reports lastUpdated rather
        /// than the time of the copy. The logged byte count comes from the source file.
        /// </summary>
        public void UploadFile(string localPath, string remotePath, DateTime lastUpdated)
        {
            Measure("UploadFile", remotePath, () =>
            {
                string destination = ToLocalPath(remotePath);
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(localPath, destination, overwrite: true);
                File.SetLastWriteTimeUtc(destination, lastUpdated);
            }, () => File.Exists(localPath) ? new FileInfo(localPath).Length : 0);
        }

        /// <summary>
        /// A missing mirrored file makes File.Copy throw, which Measure logs and rethrows. The byte
        /// count is read from the copy just written.
        /// </summary>
        public void DownloadFile(string remotePath, string localPath)
        {
            Measure("DownloadFile", remotePath, () =>
            {
                string source = ToLocalPath(remotePath);
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                File.Copy(source, localPath, overwrite: true);
            }, () => File.Exists(localPath) ? new FileInfo(localPath).Length : 0);
        }

        public void CreateDirectory(string remotePath)
        {
            Measure("CreateDirectory", remotePath, () => Directory.CreateDirectory(ToLocalPath(remotePath)));
        }

        /// <summary>
        /// A missing folder yields an empty list instead of throwing. Subfolders come before files,
        /// and each child gets its remote path rebuilt by ToRemotePath with remotePath, as passed
        /// in, as its parent. The logged count is the number of nodes.
        /// </summary>
        public IEnumerable<FileRepositoryNode> ListDirectory(string remotePath)
        {
            return Measure("ListDirectory", remotePath, () =>
            {
                string localPath = ToLocalPath(remotePath);
                if (!Directory.Exists(localPath))
                {
                    return new List<FileRepositoryNode>();
                }

                List<FileRepositoryNode> nodes = new List<FileRepositoryNode>();
                foreach (string directory in Directory.EnumerateDirectories(localPath))
                {
                    string childRemotePath = ToRemotePath(directory);
                    nodes.Add(new RepositoryDirectory(childRemotePath, remotePath));
                }

                foreach (string file in Directory.EnumerateFiles(localPath))
                {
                    string childRemotePath = ToRemotePath(file);
                    nodes.Add(new RepositoryFile(childRemotePath, remotePath, File.GetLastWriteTimeUtc(file)));
                }

                return nodes;
            }, result => result.Count);
        }

        public bool Exists(string remotePath)
        {
            return Measure("Exists", remotePath, () =>
            {
                string localPath = ToLocalPath(remotePath);
                // True when either a folder or a file exists at the mapped path.
                return Directory.Exists(localPath) || File.Exists(localPath);
            });
        }

        /// <summary>
        /// Wraps the action as a function returning true and supplies a count of 0, so void
        /// operations log Count=0. Their byte size stays null unless a provider is given.
        /// </summary>
        private void Measure(string operation, string path, Action action, Func<long> bytesProvider = null)
        {
            Measure(operation, path, () =>
            {
                action();
                return true;
            }, _ => 0, bytesProvider);
        }

        /// <summary>
        /// The count and byte providers run only after the action succeeds and inside the try, so
        /// an exception from them is also logged as a failure. Bytes are read after the action, so
        /// upload and download sizes describe files as they exist afterward. A bare throw keeps the
        /// original stack trace.
        /// </summary>
        private T Measure<T>(string operation, string path, Func<T> action, Func<T, int> countProvider = null, Func<long> bytesProvider = null)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                T result = action();
                stopwatch.Stop();
                int? count = countProvider == null ? (int?)null : countProvider(result);
                long? bytes = bytesProvider == null ? (long?)null : bytesProvider();
                log_.Debug(
                    "Local mirror operation completed Operation={Operation} Path={Path} ElapsedMs={ElapsedMs} Count={Count} Bytes={Bytes}",
                    operation,
                    path,
                    stopwatch.ElapsedMilliseconds,
                    count,
                    bytes);
                // A slow operation gets both the debug entry above and this warning.
                if (stopwatch.ElapsedMilliseconds >= SlowOperationMs)
                {
                    log_.Warning(
                        "Local mirror operation slow Operation={Operation} Path={Path} ElapsedMs={ElapsedMs} Count={Count} Bytes={Bytes}",
                        operation,
                        path,
                        stopwatch.ElapsedMilliseconds,
                        count,
                        bytes);
                }

                return result;
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                log_.Warning(
                    ex,
                    "Local mirror operation failed Operation={Operation} Path={Path} ElapsedMs={ElapsedMs}",
                    operation,
                    path,
                    stopwatch.ElapsedMilliseconds);
                throw;
            }
        }

        /// <summary>
        /// Backslashes become '/', a leading remote root is removed ignoring case, and leading
        /// separators are trimmed. With root "/nc", "/nc/sub/a.ngc" becomes "sub/a.ngc", joined
        /// under the local root with platform separators. A path outside the root keeps its whole
        /// relative form under the local root.
        /// </summary>
        private string ToLocalPath(string remotePath)
        {
            string relative = remotePath.Replace('\\', '/');
            if (relative.StartsWith(remoteRoot_, StringComparison.OrdinalIgnoreCase))
            {
                relative = relative.Substring(remoteRoot_.Length);
            }

            relative = relative.TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(localRemoteRoot_, relative);
        }

        /// <summary>
        /// Expects localPath to start with the local root, which holds for entries enumerated from
        /// folders built by ToLocalPath. With local root "C:\m" and remote root "/nc/",
        /// "C:\m\sub\a.ngc" maps to "/nc/sub/a.ngc".
        /// </summary>
        private string ToRemotePath(string localPath)
        {
            string relative = localPath.Substring(localRemoteRoot_.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string prefix = remoteRoot_.TrimEnd('/', '\\');
            return (prefix + "/" + relative.Replace(Path.DirectorySeparatorChar, '/')).Replace('\\', '/');
        }
    }
}
