/*
 * Builds the controller connection and the machine services the machine tests share, all under one
 * temporary folder that Dispose removes. Property initializers run before the constructor body, so
 * Schedulers, Units and Parameters already exist when the services are built. Dependencies fix the
 * build order: Position before ToolOffsets, Homing and RemoteSync before Mdi. Set and PinIs write
 * and compare HAL pins of any type, and Twin binds a second HAL client to a component.
 * MirrorFileSystem maps the controller's remote paths onto a local folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Bellefen.Service;
using Bellefen.Core;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Bellefen;
using Solsarel.Cnc.Machine.Files;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Files;
using Solsarel.Core.Numeric;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using Solsarel.Tests.Bellefen;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// The controller stand-in joined as Mint's CreateLocalServices joins it, for a machine with
    /// linear X, Y and Z in millimetres: position converter, homing, remote file sync over a local
    /// mirror of the controller's folder, MDI, the parameter manager and the 55-tool offset table.
    /// </summary>
    internal sealed class MachineRig : IDisposable
    {
        public MachineRig(IEnumerable<HalComponent> halComponents = null)
        {
            Folder = Directory.CreateTempSubdirectory("machine-rig-").FullName;
            // The "controller" subfolder is served both to the ControllerConnection and, below, to
            // MirrorFileSystem, so files pushed by the sync land where the controller reads them.
            C = new ControllerConnection(halComponents, Path.Combine(Folder, "controller"));
            // Axis indexes follow letter order, X 0, Y 1 and Z 2, which are the numbers jog
            // commands use in the tests.
            Axes = new[] { "X", "Y", "Z" }.Select((letter, i) => Axis(i, letter)).ToList();

            // One converter instance fills both converter roles of PositionConverter.
            var unitConverter = new BellefenUnitDetailConverter(Units.GetAvailableUnits());
            Position = new PositionConverter(C.Status, unitConverter, unitConverter, Axes);
            Homing = new HomingController(Schedulers, Axes, C.Status, C.Command);
            // "local" is the client-side copy; the remote root "/home/machine" is the prefix that
            // MirrorFileSystem strips off.
            var repository = new RemoteFileRepository(new MirrorFileSystem(Path.Combine(Folder, "controller")),
                Directory.CreateDirectory(Path.Combine(Folder, "local")).FullName, "/home/machine");
            RemoteSync = new MachinekitRemoteFileRepositorySyncHandler(Schedulers, C.Command, C.Status, repository);
            Mdi = new MdiController(C.Status, C.Command, Homing, RemoteSync, new JogActivityStatus());

            // Tools 1 to 55, each starting at a zero position in millimetres and degrees.
            var tools = Enumerable.Range(1, 55)
                .Select(i => new ToolOffset(i, new UnitizedPosition(Mm, Deg, new Solsarel.Core.Numeric.Position()), i));
            // Offset editing is gated by a stream built from task and interpreter status.
            ToolOffsets = new ToolOffsetController(C.Command, C.Status.IoStatusTopic, Position, tools,
                OffsetEditAvailability.Observe(C.Status.TaskStatusTopic, C.Status.InterpStatusTopic));
        }

        public ImmediateSchedulers Schedulers { get; } = new ImmediateSchedulers();
        public DefaultUnitDetailProvider Units { get; } = new DefaultUnitDetailProvider();
        /// <summary>
        /// Mm and Deg are looked up again on every access.
        /// </summary>
        public UnitDetail Mm => Units.GetUnitByAbbreviation("mm");
        public UnitDetail Deg => Units.GetUnitByAbbreviation("deg");
        public string Folder { get; }
        public ControllerConnection C { get; }
        public List<MachineAxisConfig> Axes { get; }
        public PositionConverter Position { get; }
        public HomingController Homing { get; }
        public MachinekitRemoteFileRepositorySyncHandler RemoteSync { get; }
        public MdiController Mdi { get; }
        public NcParameterManager Parameters { get; } = new NcParameterManager();
        public ToolOffsetController ToolOffsets { get; }

        /// <summary>
        /// On, every axis homed, in the given mode.
        /// </summary>
        public void PowerOnHomed(TaskMode mode)
        {
            // Homing always happens in Manual, whatever mode is asked for. One home command with
            // axis index -1 is sent, and the wait then requires every axis to be homed.
            C.PowerOn(TaskMode.Manual);
            C.SendCompleted(cb => C.Command.SendEmcAxisHome(-1, cb, 5000));
            ControllerConnection.WaitUntil(() => Homing.AllAxesHomed, "all axes homed");
            // The mode changes only when something other than Manual is requested.
            if (mode != TaskMode.Manual)
            {
                C.SendCompleted(cb => C.Command.SendEmcTaskSetMode(mode, cb, 5000));
            }
        }

        /// <summary>
        /// A second HAL client bound to the same component on the controller. The named pins are
        /// its outputs, set as the controller's HAL would drive them; the others are inputs that
        /// read what Mint's client set on the controller.
        /// </summary>
        public HalComponent Twin(HalComponent component, params string[] drivenPins)
        {
            // The copy has the component's name and pin types, with directions chosen per pin:
            // named pins become outputs and all others inputs.
            var copy = new HalComponent(component.Name, component.AutoReady, component.Pins.Items.Select(p =>
                new HalPin(p.Name, p.Type, drivenPins.Contains(p.Name) ? HalPinDirection.Out : HalPinDirection.In)).ToList());
            // Kept in twins_ so that Dispose releases these clients before the connection they
            // use.
            twins_.Add(new HalRemoteService("hal", true, new[] { copy }, Observable.Never<long>(), C.Poller, C.Instance));
            // Waits until both the original and the copy are synced, so later reads see values
            // that came through the controller.
            ControllerConnection.WaitUntil(() => copy.Synced && component.Synced, component.Name + " bound twice");
            return copy;
        }

        /// <summary>
        /// Sets a pin of any type to the value.
        /// </summary>
        public static void Set(HalComponent component, string pin, double value)
        {
            // Single throws if the pin name is not found, failing the test at the misspelt name.
            var p = component.Pins.Items.Single(x => x.Name == pin);
            switch (p.Type)
            {
                // Any nonzero value sets a bit, and 0 clears it. For S32 and U32 the double is
                // cast, so 2.9 becomes 2. Any type not listed is written as a float.
                case HalValueType.Bit: p.Bit = value != 0; break;
                case HalValueType.S32: p.S32 = (int)value; break;
                case HalValueType.U32: p.U32 = (uint)value; break;
                default: p.Float = value; break;
            }
        }

        /// <summary>
        /// Returns a predicate for WaitUntil that reads the pin again on each call. Bits compare as
        /// 1 or 0. The match is exact equality, so expected floats must be the exact converted
        /// values, such as 25.4 for 1 in.
        /// </summary>
        public static Func<bool> PinIs(HalComponent component, string pin, double value) =>
            () => component.Pins.Items.Single(p => p.Name == pin) is var p
                && (p.Type == HalValueType.Bit ? (p.Bit ? 1 : 0) : p.Type == HalValueType.S32 ? p.S32 : p.Type == HalValueType.U32 ? p.U32 : p.Float) == value;

        private readonly List<HalRemoteService> twins_ = new List<HalRemoteService>();

        /// <summary>
        /// Every axis gets the same linear configuration with the default homing setup; only the
        /// index and letter differ.
        /// </summary>
        private static MachineAxisConfig Axis(int index, string letter) =>
            new MachineAxisConfig(index, letter, "Linear", 1, 0.5, -500, 500, true, true, 100, 1000, 0, true,
                string.Empty, false, false, MachineAxisHomingConfig.GetDefaultConfig(), null, null, null, null,
                null, null, null, null, null);

        public void Dispose()
        {
            // Tear-down runs in order: MDI first, then the twin HAL clients, then the connection,
            // and last the folder.
            Mdi.Dispose();
            twins_.ForEach(m => m.Dispose());
            C.Dispose();
            // An IOException while deleting the folder is ignored, so a file still held open does
            // not fail an otherwise passing test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// All three schedulers are ImmediateScheduler, so work scheduled on any of them runs
        /// synchronously on the caller's thread.
        /// </summary>
        internal sealed class ImmediateSchedulers : ISchedulerProvider
        {
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler Immediate => ImmediateScheduler.Instance;
            public IScheduler Default => ImmediateScheduler.Instance;
        }

        /// <summary>
        /// The controller's file system as a local folder (remote paths under /home/machine).
        /// </summary>
        private sealed class MirrorFileSystem : IRemoteFileSystem
        {
            private readonly string root_;

            public MirrorFileSystem(string root)
            {
                root_ = root;
                Directory.CreateDirectory(root);
            }

            /// <summary>
            /// Removes "/home/machine" and the leading slash, so "/home/machine/params.var" maps to
            /// params.var under the root folder.
            /// </summary>
            private string Local(string remote) => Path.Combine(root_, remote.Replace("/home/machine", string.Empty).TrimStart('/'));

            /// <summary>
            /// There is no connection to open or close.
            /// </summary>
            public void Connect() { }
            public void Disconnect() { }
            /// <summary>
            /// Creates the parent folder, overwrites any existing file, then stores lastUpdated as
            /// the UTC write time that ListDirectory reports back.
            /// </summary>
            public void UploadFile(string localPath, string remotePath, DateTime lastUpdated)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Local(remotePath)));
                File.Copy(localPath, Local(remotePath), true);
                File.SetLastWriteTimeUtc(Local(remotePath), lastUpdated);
            }
            public void DownloadFile(string remotePath, string localPath) => File.Copy(Local(remotePath), localPath, true);
            public void DeleteFile(string path) => File.Delete(Local(path));
            public void DeleteDirectory(string path) => Directory.Delete(Local(path), true);
            public void CreateDirectory(string remotePath) => Directory.CreateDirectory(Local(remotePath));
            public bool Exists(string remotePath) => File.Exists(Local(remotePath)) || Directory.Exists(Local(remotePath));
            /// <summary>
            /// Child paths are the remote path without its trailing slash plus "/" and the name,
            /// and each child records the listed path as its parent. ToList reads the whole folder
            /// before returning.
            /// </summary>
            public IEnumerable<FileRepositoryNode> ListDirectory(string remotePath) =>
                new DirectoryInfo(Local(remotePath)).EnumerateFileSystemInfos().Select(i => i is DirectoryInfo
                    ? (FileRepositoryNode)new RepositoryDirectory(remotePath.TrimEnd('/') + "/" + i.Name, remotePath)
                    : new RepositoryFile(remotePath.TrimEnd('/') + "/" + i.Name, remotePath, i.LastWriteTimeUtc)).ToList();
        }
    }
}
