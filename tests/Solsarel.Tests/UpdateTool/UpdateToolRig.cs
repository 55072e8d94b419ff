using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Concurrency;
using System.Text;
using ControlUpdateTool;
using ControlUpdateTool.Control;
using Newtonsoft.Json;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;

namespace Solsarel.Tests.UpdateTool
{
    /// <summary>
    /// The update tool's pieces joined as its Bootstrapper joins them, on the SSH controller
    /// stand-in (emptied first): one SSH command handler and logger, a local mirror of the
    /// controller's update folder over SFTP, the indented JSON serializer. The firmware folders
    /// beside the test assembly, where the updaters look for their catalogs, are made by the tests
    /// and removed at the end.
    /// </summary>
    internal sealed class UpdateToolRig : IDisposable
    {
        private static readonly string[] FirmwareFolders = { "control_firmware", "tint_firmware", "ethercat_firmware" };
        private readonly string mirror_ = Path.Combine(Path.GetTempPath(), "jd2updatemir-" + Guid.NewGuid().ToString("N"));

        public UpdateToolRig()
        {
            ControllerStandIn.Reset();
            // The Bootstrapper makes the local staging folder before anything runs.
            Directory.CreateDirectory(mirror_);
            Logger = new Logger(Schedulers);
            Handler = new RemoteUpdateCommandHandler(Schedulers, ControllerStandIn.Login(), Logger);
            Repository = new RemoteFileRepository(new SftpRemoteFileSystem(ControllerStandIn.Login()), mirror_, ControllerStandIn.UpdateFolder);
            Common = new EditingVmCommonServices(Schedulers, new NoTranslationTranslator(), null, new DefaultUnitDetailProvider());
        }

        public ISchedulerProvider Schedulers { get; } = new ImmediateSchedulers();
        public JsonObjectSerializer Serializer { get; } = new JsonObjectSerializer(new JsonSerializerSettings
        {
            DefaultValueHandling = DefaultValueHandling.Include,
            Formatting = Formatting.Indented,
        });
        public Logger Logger { get; }
        public RemoteUpdateCommandHandler Handler { get; }
        public RemoteFileRepository Repository { get; }
        public EditingVmCommonServices Common { get; }

        /// <summary>The commands sent to the controller so far, in order.</summary>
        public List<string> Commands => Logger.LogMessages.Items.Where(m => m.StartsWith("# ")).ToList();

        /// <summary>Sets the version file the controller reports (/tmp/control.json).</summary>
        public void SetControllerVersion(VersionTuple version, string architecture)
        {
            ControllerStandIn.Put("/tmp/control.json", Serializer.SerializeObject(new ControlFirmwareDescriptor(version, null, architecture)));
        }

        /// <summary>
        /// Writes control_firmware/packages.json naming the given packages, and for each its archive
        /// (a folder holding one .deb named for the version), unless it is to be missing.
        /// </summary>
        public void ControlCatalog(params (ControlFirmwareDescriptor Firmware, bool ArchiveMissing)[] packages)
        {
            var folder = FirmwareFolder("control_firmware");
            var entries = new List<ControlFileDescriptor>();
            foreach (var (firmware, missing) in packages)
            {
                var name = $"control_{firmware.ControllerVersion.VersionString.Replace('.', '_')}_{firmware.Architecture}";
                entries.Add(new ControlFileDescriptor(firmware, name + ".tar.gz"));
                if (missing)
                    continue;
                using (var file = File.Create(Path.Combine(folder, name + ".tar.gz")))
                using (var gzip = new GZipStream(file, CompressionLevel.Fastest))
                using (var tar = new TarWriter(gzip, TarEntryFormat.Ustar))
                {
                    tar.WriteEntry(new UstarTarEntry(TarEntryType.Directory, name + "/"));
                    tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, $"{name}/solsarel-control_{firmware.ControllerVersion.VersionString}_{firmware.Architecture}.deb")
                    {
                        DataStream = new MemoryStream(Encoding.ASCII.GetBytes("!<arch>\n")),
                    });
                }
            }

            File.WriteAllText(Path.Combine(folder, "packages.json"), Serializer.SerializeObject(entries));
        }

        /// <summary>A torch interface firmware file (henx format 11) in tint_firmware.</summary>
        public string TintFirmware(string fileName)
        {
            var path = Path.Combine(FirmwareFolder("tint_firmware"), fileName);
            File.WriteAllText(path, "JDSQBL11" + new string('\0', 12));
            return path;
        }

        /// <summary>Writes ethercat_firmware/slave_firmware.json and each entry's file (its content is its name).</summary>
        public void EthercatCatalog(params EthercatSlaveFileDescriptor[] slaves)
        {
            var folder = FirmwareFolder("ethercat_firmware");
            foreach (var slave in slaves)
            {
                var path = Path.Combine(folder, slave.LocalFilePath);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, slave.LocalFilePath);
            }

            File.WriteAllText(Path.Combine(folder, "slave_firmware.json"), Serializer.SerializeObject(slaves));
        }

        private static string FirmwareFolder(string name)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            Handler.Dispose();
            foreach (var folder in FirmwareFolders.Select(f => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)).Append(mirror_))
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        private sealed class ImmediateSchedulers : ISchedulerProvider
        {
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler Immediate => ImmediateScheduler.Instance;
            public IScheduler Default => ImmediateScheduler.Instance;
        }
    }
}
