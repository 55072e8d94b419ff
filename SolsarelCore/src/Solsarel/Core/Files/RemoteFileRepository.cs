/*
 * Keeps a local folder and a controller folder matched through IRemoteFileSystem. Synchronize
 * lists both trees as relative, slash-separated paths and creates missing directories on each
 * side. It then decides per file between upload, download, delete or nothing. The set of files on
 * both sides after a run is kept in syncedFiles_, which lets the next run tell a deletion from a
 * new file. Directories are only ever created, never deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;

namespace Solsarel.Core.Files
{
    /// <summary>
    /// A local folder kept in step with a folder on the controller. <see cref="Synchronize"/>
    /// compares both trees: a file on one side only is copied to the other, a file on both sides
    /// is copied from the side with the newer write time (compared to the second, the controller
    /// keeps no more), and a copied file keeps its write time so the next run sees both equal. A
    /// file that was on both sides at the last run and is now gone from one side was deleted
    /// there, and is deleted on the other side too.
    /// </summary>
    public class RemoteFileRepository
    {
        private static readonly ILogger log_ = Log.ForContext<RemoteFileRepository>();

        private readonly IRemoteFileSystem fileSystem_;
        /// <summary>
        /// Serializes Synchronize calls, which also keeps syncedFiles_ and the Connect/Disconnect
        /// pairing consistent.
        /// </summary>
        private readonly object sync_ = new object();
        /// <summary>
        /// Null until a run completes. On the first run nothing counts as deleted, so a file on one
        /// side only is always copied.
        /// </summary>
        private HashSet<string> syncedFiles_;

        public RemoteFileRepository(IRemoteFileSystem fileSystem, string localRoot, string remoteRoot)
        {
            fileSystem_ = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            if (localRoot == null)
            {
                throw new ArgumentNullException(nameof(localRoot));
            }

            if (remoteRoot == null)
            {
                throw new ArgumentNullException(nameof(remoteRoot));
            }

            var local = localRoot.NormalizeFileSlashes().TrimEnd('/');
            // Trailing slashes are trimmed so ToRemote and ToLocal join with one separator. A
            // remote root of just "/" becomes an empty string, so ToRemote still yields "/name".
            var remote = remoteRoot.NormalizeFileSlashes().TrimEnd('/');
            LocalRoot = new RepositoryDirectory(local, System.IO.Path.GetDirectoryName(local)?.NormalizeFileSlashes());
            RemoteRoot = new RepositoryDirectory(remote, ParentOf(remote));
        }

        /// <summary>The local folder (no trailing slash).</summary>
        public RepositoryDirectory LocalRoot { get; }

        /// <summary>The folder on the controller (no trailing slash).</summary>
        public RepositoryDirectory RemoteRoot { get; }

        /// <summary>Brings both folders to the same files, as described on the class.</summary>
        public void Synchronize()
        {
            lock (sync_)
            {
                // Created before connecting so ListLocal can enumerate it even on the first run.
                Directory.CreateDirectory(LocalRoot.Path);
                fileSystem_.Connect();
                // Disconnect runs in finally even if listing or a transfer throws. In that case
                // syncedFiles_ keeps the previous run's set, because its assignment at the end is
                // skipped.
                try
                {
                    if (!fileSystem_.Exists(RemoteRoot.Path))
                    {
                        fileSystem_.CreateDirectory(RemoteRoot.Path);
                    }

                    // Ordinal keys make paths case-sensitive, so names that differ only in case
                    // count as different files.
                    var remoteFiles = new Dictionary<string, DateTime>(StringComparer.Ordinal);
                    var remoteDirs = new HashSet<string>(StringComparer.Ordinal);
                    ListRemote(RemoteRoot.Path, string.Empty, remoteFiles, remoteDirs);

                    var localFiles = new Dictionary<string, DateTime>(StringComparer.Ordinal);
                    var localDirs = new HashSet<string>(StringComparer.Ordinal);
                    ListLocal(localFiles, localDirs);

                    // Ordering by length creates each parent on the controller before its
                    // children, since a parent path is always shorter than anything below it.
                    foreach (var dir in localDirs.Except(remoteDirs).OrderBy(d => d.Length))
                    {
                        fileSystem_.CreateDirectory(ToRemote(dir));
                    }

                    // No order is needed locally, because Directory.CreateDirectory also creates
                    // missing parents.
                    foreach (var dir in remoteDirs.Except(localDirs))
                    {
                        Directory.CreateDirectory(ToLocal(dir));
                    }

                    var synced = new HashSet<string>(StringComparer.Ordinal);
                    // The union lists each path once even when it exists on both sides.
                    foreach (var file in localFiles.Keys.Union(remoteFiles.Keys).ToList())
                    {
                        bool isLocal = localFiles.TryGetValue(file, out var localTime);
                        bool isRemote = remoteFiles.TryGetValue(file, out var remoteTime);
                        bool wasSynced = syncedFiles_ != null && syncedFiles_.Contains(file);

                        if (isLocal && isRemote)
                        {
                            // Both times are cut to whole UTC seconds. Local 10:00:05.700 against
                            // remote 10:00:05 counts as equal and copies nothing, while
                            // 10:00:06.100 against 10:00:05 uploads.
                            var local = Truncate(localTime);
                            var remote = Truncate(remoteTime);
                            if (local > remote)
                            {
                                // The untruncated local time goes along so the controller copy
                                // gets the local file's write time.
                                Upload(file, localTime);
                            }
                            else if (remote > local)
                            {
                                Download(file, remoteTime);
                            }

                            // Equal times still count as synced, so a later deletion on either
                            // side is carried over.
                            synced.Add(file);
                        }
                        else if (isLocal)
                        {
                            // The file is local only. If it was on both sides last run, the
                            // controller copy was deleted; otherwise the file is new here and is
                            // sent. A deleted file is left out of synced.
                            if (wasSynced)
                            {
                                log_.Debug("Deleting {File} locally, it was deleted on the controller", file);
                                File.Delete(ToLocal(file));
                            }
                            else
                            {
                                Upload(file, localTime);
                                synced.Add(file);
                            }
                        }
                        else
                        {
                            // The file is on the controller only, so this mirrors the local-only
                            // case with the sides swapped.
                            if (wasSynced)
                            {
                                log_.Debug("Deleting {File} on the controller, it was deleted locally", file);
                                fileSystem_.DeleteFile(ToRemote(file));
                            }
                            else
                            {
                                Download(file, remoteTime);
                                synced.Add(file);
                            }
                        }
                    }

                    // The set is replaced only after every file was handled, and holds just the
                    // files now on both sides.
                    syncedFiles_ = synced;
                }
                finally
                {
                    fileSystem_.Disconnect();
                }
            }
        }

        /// <summary>
        /// True when the file (a path on the controller, or one relative to the remote root) is
        /// part of the repository, i.e. present in the local copy.
        /// </summary>
        public bool RemoteFileExistsInRepo(string remotePath)
        {
            if (string.IsNullOrWhiteSpace(remotePath))
            {
                return false;
            }

            var path = remotePath.NormalizeFileSlashes();
            string relative;
            // With remote root /home/repo, /home/repo/a/b.txt gives a/b.txt, and a/b.txt is taken
            // as already relative. /other/b.txt lies outside the root and yields false.
            if (path.StartsWith(RemoteRoot.Path + "/", StringComparison.Ordinal))
            {
                relative = path.Substring(RemoteRoot.Path.Length + 1);
            }
            else if (!path.StartsWith("/", StringComparison.Ordinal))
            {
                relative = path;
            }
            else
            {
                return false;
            }

            // Only the local copy is checked, so the answer reflects the last run plus local
            // changes since then, not the controller's current state.
            return File.Exists(ToLocal(relative));
        }

        private void ListRemote(string remoteDir, string relativeDir, Dictionary<string, DateTime> files, HashSet<string> dirs)
        {
            // A null listing is treated as an empty directory.
            foreach (var node in fileSystem_.ListDirectory(remoteDir) ?? Enumerable.Empty<FileRepositoryNode>())
            {
                var name = node.Name;
                // Skipping "." and ".." keeps the recursion from revisiting the current or parent
                // directory.
                if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                {
                    continue;
                }

                var relative = relativeDir.Length == 0 ? name : relativeDir + "/" + name;
                if (node is RepositoryDirectory)
                {
                    dirs.Add(relative);
                    // The relative path grows with each level, giving keys like a/b/c.txt that
                    // match ListLocal's.
                    ListRemote(remoteDir + "/" + name, relative, files, dirs);
                }
                else if (node is RepositoryFile file)
                {
                    files[relative] = file.LastWriteTimeUtc;
                }
            }
        }

        private void ListLocal(Dictionary<string, DateTime> files, HashSet<string> dirs)
        {
            var root = new DirectoryInfo(LocalRoot.Path);
            foreach (var dir in root.EnumerateDirectories("*", SearchOption.AllDirectories))
            {
                dirs.Add(Relative(root, dir.FullName));
            }

            foreach (var file in root.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                files[Relative(root, file.FullName)] = file.LastWriteTimeUtc;
            }
        }

        private void Upload(string relative, DateTime localTimeUtc)
        {
            log_.Debug("Sending {File} to the controller", relative);
            fileSystem_.UploadFile(ToLocal(relative), ToRemote(relative), localTimeUtc);
        }

        private void Download(string relative, DateTime remoteTimeUtc)
        {
            log_.Debug("Fetching {File} from the controller", relative);
            var local = ToLocal(relative);
            // The parent folder is made sure to exist before the file is written.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(local));
            fileSystem_.DownloadFile(ToRemote(relative), local);
            // Setting the local write time to the controller's makes both sides equal at the next
            // comparison. Without it, the fresh download would look newer and be uploaded back.
            File.SetLastWriteTimeUtc(local, remoteTimeUtc);
        }

        private string ToRemote(string relative) => RemoteRoot.Path + "/" + relative;

        private string ToLocal(string relative) => System.IO.Path.Combine(LocalRoot.Path, relative.Replace('/', System.IO.Path.DirectorySeparatorChar));

        private static string Relative(DirectoryInfo root, string fullName)
        {
            // Separators become "/" so local keys equal remote ones. For example, root C:\repo and
            // C:\repo\a\b.txt give a/b.txt.
            return System.IO.Path.GetRelativePath(root.FullName, fullName).Replace('\\', '/');
        }

        private static DateTime Truncate(DateTime time)
        {
            var utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            // Local times are converted to UTC; other kinds are taken as they are. Dropping the
            // tick remainder turns 10:00:05.7 into 10:00:05.
            return new DateTime(utc.Ticks - (utc.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);
        }

        private static string ParentOf(string path)
        {
            int slash = path.LastIndexOf('/');
            // /home/user/repo gives /home/user, /repo gives "/", and a path without a slash gives
            // null.
            return slash > 0 ? path.Substring(0, slash) : (slash == 0 ? "/" : null);
        }
    }
}
