/*
 * Synchronizes a local folder with a controller folder that is reached through remote paths under
 * a fixed root. The first sync checks that files cross in both directions and that the newer write
 * time wins; the second checks that edits and deletions carry over. The constructor builds the
 * remote file system by reflection and passes it to the repository with the local folder and the
 * remote root. Dispose deletes the whole temporary tree.
 */
using System;
using System.IO;
using Solsarel.Core.Files;
using Xunit;

namespace Solsarel.Tests.Core
{
    public sealed class RemoteFileRepositoryTests : IDisposable
    {
        /// <summary>
        /// Remote paths start with this root; RemoteFileExistsInRepo accepts paths under it and
        /// rejects paths outside it.
        /// </summary>
        private const string RemoteRoot = "/home/nc";
        private readonly string root_ = Path.Combine(Path.GetTempPath(), "solsarel-sync-" + Guid.NewGuid().ToString("N"));
        private readonly string local_;
        private readonly string controller_;
        private readonly RemoteFileRepository repo_;

        public RemoteFileRepositoryTests()
        {
            local_ = Path.Combine(root_, "local");
            controller_ = Path.Combine(root_, "controller");
            // Mint's own stand-in for the controller's file system: a local folder behind the
            // remote paths (internal to Mint, so it is built by name).
            var type = Type.GetType("Solsarel.Mint.Diagnostics.LocalMirrorRemoteFileSystem, mint", true);
            // The arguments are the backing folder and then the remote root; because Type.GetType
            // is called with throwOnError true, a missing type fails here rather than later.
            var fileSystem = (IRemoteFileSystem)Activator.CreateInstance(type, controller_, RemoteRoot);
            repo_ = new RemoteFileRepository(fileSystem, local_, RemoteRoot);
        }

        public void Dispose()
        {
            Directory.Delete(root_, true);
        }

        [Fact]
        public void FilesTravelBothWaysAndTheNewerWins()
        {
            // Every seeded file is backdated two hours except the controller's machine.ini, which
            // is one hour old, so that "new" copy is the newer one and wins over the local "old".
            Write(local_, "programs/a.ngc", "G0 X1", DateTime.UtcNow.AddHours(-2));
            Write(controller_, "tool.tbl", "T1", DateTime.UtcNow.AddHours(-2));
            Write(local_, "machine.ini", "old", DateTime.UtcNow.AddHours(-2));
            Write(controller_, "machine.ini", "new", DateTime.UtcNow.AddHours(-1));

            repo_.Synchronize();

            Assert.Equal("G0 X1", File.ReadAllText(Path.Combine(controller_, "programs", "a.ngc")));
            Assert.Equal("T1", File.ReadAllText(Path.Combine(local_, "tool.tbl")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(local_, "machine.ini")));
            Assert.True(repo_.RemoteFileExistsInRepo(RemoteRoot + "/programs/a.ngc"));
            Assert.False(repo_.RemoteFileExistsInRepo("/elsewhere/a.ngc"));

            // An edit on one side goes across; a file deleted on one side goes on the other.
            Write(local_, "tool.tbl", "T2", DateTime.UtcNow);
            // Deleted on the controller only; the second sync then removes the local copy.
            File.Delete(Path.Combine(controller_, "programs", "a.ngc"));
            repo_.Synchronize();

            Assert.Equal("T2", File.ReadAllText(Path.Combine(controller_, "tool.tbl")));
            Assert.False(File.Exists(Path.Combine(local_, "programs", "a.ngc")));
        }

        private static void Write(string folder, string relative, string content, DateTime writeTimeUtc)
        {
            // Relative paths are given with forward slashes and converted to the platform
            // separator.
            var path = Path.Combine(folder, relative.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            // The write time is set after writing, because WriteAllText stamps the current time.
            File.SetLastWriteTimeUtc(path, writeTimeUtc);
        }
    }
}
