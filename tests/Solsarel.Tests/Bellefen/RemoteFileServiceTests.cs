/*
 * Runs one file through a RemoteFileService end to end against an FTP server on the loopback
 * address: upload, list, download, compare, delete, then list again. The service sees the
 * controller only through a BellefenInstance built over a SourceCache of service descriptors. The
 * test adds a single "file" descriptor to that cache, carrying the URI read from the environment.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Bellefen.Core;
using Bellefen.Service;
using DynamicData;
using Xunit;

namespace Solsarel.Tests.Bellefen
{
    /// <summary>
    /// The controller's file service over FTP, on the FTP stand-in that stubs/ssh-controller/start.sh
    /// starts (its address read from the environment), listed as the controller's "file" service.
    /// </summary>
    public class RemoteFileServiceTests
    {
        [Fact]
        public async Task FileIsUploadedListedDownloadedAndDeleted()
        {
            var uri = Environment.GetEnvironmentVariable("SOLSAREL_CONTROLLER_FTP_URI");
            Assert.False(string.IsNullOrEmpty(uri), "SOLSAREL_CONTROLLER_FTP_URI is not set: start the controller stand-ins first (. stubs/ssh-controller/start.sh)");
            Assert.StartsWith("ftp://127.0.0.1:", uri);
            var services = new SourceCache<ServiceDescriptor, string>(d => d.Name);
            var instance = new BellefenInstance("controller.local.", "127.0.0.1", "host-uuid", services.AsObservableCache());
            // The service is built before its descriptor exists in the cache; the Ready assertion
            // further down shows it picks up the descriptor added afterwards.
            var service = new RemoteFileService("file", true, instance);
            services.AddOrUpdate(new ServiceDescriptor
            {
                Hostname = "controller.local.", IPAddress = "127.0.0.1", HostUuid = "host-uuid",
                Type = "file", Name = "file", Uuid = "file", Uri = uri, ResolvedUri = uri,
            });
            // A GUID in "N" form is 32 hex digits without hyphens, and the file name reuses the
            // folder name, so each run uploads under a fresh name.
            var folder = Path.Combine(Path.GetTempPath(), "solsarel-ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var name = Path.GetFileName(folder) + ".ngc";
            var local = new FileInfo(Path.Combine(folder, name));
            File.WriteAllText(local.FullName, "G0 X10\nM30\n");

            Assert.True(service.Ready);
            Assert.True(await service.UploadFileAsync(local, null));
            Assert.Contains(name, await service.DownloadFileList(string.Empty));
            Assert.True(await service.DownloadFileAsync(name, Path.Combine(folder, "back"), null));
            Assert.Equal("G0 X10\nM30\n", File.ReadAllText(Path.Combine(folder, "back", name)));
            Assert.True(await service.DeleteFileAsync(name));
            Assert.DoesNotContain(name, await service.DownloadFileList(string.Empty));
            Directory.Delete(folder, true);
            service.Dispose();
        }
    }
}
