using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using Bellefen.Core;
using Bellefen.Service;
using ReactiveUI;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Bellefen;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Cnc.Nc.Rs274;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Tests.Bellefen;
using Xunit;
using Position = Solsarel.Core.Numeric.Position;

namespace Solsarel.Tests.Cam
{
    /// <summary>
    /// What the wizards are built on in Mint, joined to the controller stand-in (a machine in
    /// millimetres): parameters, work and probe offsets (probe 1 the ohmic torch, probe 2 the work
    /// probe), the machine's program workspace and auto controller, and the file creation handler
    /// writing generated programs to a temp folder; its open handler only notes each file, which
    /// the tests then open with the interpreter.
    /// </summary>
    public sealed class CamRig : IDisposable
    {
        private readonly ControllerConnection c_ = new ControllerConnection();

        public CamRig()
        {
            Folder = Directory.CreateTempSubdirectory("cam-rig-").FullName;
            Command = c_.Command;
            Status = c_.Status;
            var converter = new BellefenUnitDetailConverter(Units.GetAvailableUnits());
            Position = new PositionConverter(Status, converter, converter, Axes);
            WorkOffsets = new WorkOffsetController(Parameters.NumberedParameters, Parameters, new Handler<MachineMdiCommand>(),
                Position, new ToolOffsetController(Command, Status.IoStatusTopic, Position), 41);
            Probes = new ProbeOffsetController(Mm, Deg, Parameters, Parameters.NumberedParameters,
                new[] { Probe(1, 0), Probe(2, 4) },
                new Dictionary<int, ProbeMachineDef>
                {
                    [1] = new ProbeMachineDef(0, 1, 0, 0, ProbeRole.Ohmic),
                    [2] = new ProbeMachineDef(2, 42, 120, 121, ProbeRole.WorkProbe, "wp-actuate"),
                });
            Workspace = new MachineNcProgramWorkspace(Schedulers, Position,
                new Rs274InterpFactory(Units, Mm, new Rs274InterpSettings(), new NcParameterInterpSynchronizer(Parameters)),
                Command, Status, new NcWorkspaceConfig(Folder, "/home/machine/nc", null), new Handler<SyncRemoteCommand>(),
                new NoRestart(), new Handler<MachineErrorMessageCommand>());
            Auto = new AutoController(Status, Command, new Solsarel.Cnc.Machine.Homing.HomingController(Schedulers, Axes, Status, Command),
                Workspace, new Handler<SyncRemoteCommand>(), null, new HalBitInput(new HalPin("run-block", HalValueType.Bit)));
            FileHandler = new NcFileCreationHandler(Schedulers, new Handler<NgcOpenFileCommand>(c => Created.Add(c.FilePath)), Folder, ".ngc");
        }

        public Schedulers Schedulers { get; } = new Schedulers();
        public NoTranslationTranslator Translator { get; } = new NoTranslationTranslator();
        public DefaultUnitDetailProvider Units { get; } = new DefaultUnitDetailProvider();
        public UnitDetail Mm => DefaultUnitDetailProvider.Millimeter;
        public UnitDetail Deg => DefaultUnitDetailProvider.Degree;
        public string Folder { get; }
        public CommandService Command { get; }
        public StatusService Status { get; }
        public PositionConverter Position { get; }
        public NcParameterManager Parameters { get; } = new NcParameterManager();
        public WorkOffsetController WorkOffsets { get; }
        public ProbeOffsetController Probes { get; }
        public MachineNcProgramWorkspace Workspace { get; }
        public AutoController Auto { get; }
        public NcFileCreationHandler FileHandler { get; }
        public Handler<LockKeysCommand> KeyLocker { get; } = new Handler<LockKeysCommand>();
        public List<string> Created { get; } = new List<string>();

        /// <summary>A = index 3 turns a tube lying along X.</summary>
        public MachineAxisConfig RotaryAxis { get; } = Axis(3, "A", "Angular");

        public List<MachineAxisConfig> Axes { get; } = new[] { "X", "Y", "Z" }.Select((letter, i) => Axis(i, letter, "Linear")).ToList();

        /// <summary>
        /// The shipped system NC files (015's systemnc folder, copied beside the tests).
        /// </summary>
        public static string SystemNc => Path.Combine(AppContext.BaseDirectory, "systemnc");

        /// <summary>
        /// Activates the wizard (which puts its inputs in the user's units), sets the inputs, runs
        /// its command, and returns the program it generated.
        /// </summary>
        public string Generate(IActivatableViewModel vm, Func<ReactiveCommand<Unit, Unit>> command, Action setInputs = null)
        {
            vm.Activator.Activate();
            setInputs?.Invoke();
            int before = Created.Count;
            Assert.True(((System.Windows.Input.ICommand)command()).CanExecute(null), "the wizard cannot generate");
            command().Execute().Subscribe();
            Assert.Equal(before + 1, Created.Count);
            return Created.Last();
        }

        /// <summary>
        /// Opens the program with the interpreter and the system NC files, as the machine's
        /// workspace would, with the controller's parameters and the given probe cycle outputs
        /// (which the cycles' stand-ins in the interpreter leave alone); then hands those outputs
        /// and what the run left in the wizard scratch block (#4700-#4799) to the controller's
        /// parameters, the run counter last.
        /// </summary>
        public NcFile OpenAndCommit(string path, params NcParameter[] cycleOutputs)
        {
            var interp = new Rs274Interp(new[] { SystemNc }, Units, Mm);
            interp.SetNumberedParameters(Parameters.NumberedParameters.Items.Concat(cycleOutputs).ToList());
            NcInterpCode code = interp.OpenFile(path, null, CancellationToken.None, null);
            Assert.True(code == NcInterpCode.Ok, interp.SavedError);
            NcFile file = interp.FileTable[path];
            var scratch = cycleOutputs.Concat(file.Blocks.OfType<NcCommandBlock>().Where(b => b.ChangedParameters != null)
                .SelectMany(b => b.ChangedParameters)
                .Where(p => p.Address >= 4700 && p.Address <= 4799))
                .GroupBy(p => p.Address)
                .Select(g => new NcParameter(g.Key, g.Last().Value))
                .OrderBy(p => p.Address == 4799)
                .ToList();
            Parameters.SetParameterRange(scratch);
            return file;
        }

        private ProbeConfig Probe(int index, double diameter) =>
            new ProbeConfig(index, "probe " + index, new UnitizedPosition(Mm, Deg, new Position()), 500, 50, 0.25, diameter,
                new UnitizedPosition(Mm, Deg, new Position()));

        private static MachineAxisConfig Axis(int index, string letter, string type) =>
            new MachineAxisConfig(index, letter, type, 1, 0.5, -500, 500, true, true, 100, 1000, 0, true,
                string.Empty, false, false, MachineAxisHomingConfig.GetDefaultConfig(), null, null, null, null,
                null, null, null, null, null);

        public void Dispose()
        {
            FileHandler.Dispose();
            Auto.Dispose();
            Workspace.Dispose();
            Probes.Dispose();
            Position.Dispose();
            c_.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private sealed class NoRestart : INcRestartBuilder
        {
            public NcInterpCode BuildRestartProgram(NcSelection restartSelection, NcProgram mainProgram, INcInterp interp, NcProgramRunType runType, out string[] restartImage) =>
                throw new NotSupportedException();
        }
    }

    public sealed class Schedulers : ISchedulerProvider
    {
        public IScheduler Dispatcher => ImmediateScheduler.Instance;
        public IScheduler Immediate => ImmediateScheduler.Instance;
        public IScheduler Default => ImmediateScheduler.Instance;
    }

    /// <summary>
    /// An enabled command handler that records what it is given.
    /// </summary>
    public sealed class Handler<T> : ICommandHandler<T>
    {
        private readonly Action<T> execute_;

        public Handler(Action<T> execute = null) => execute_ = execute;

        public List<T> Executed { get; } = new List<T>();
        public bool Enabled => true;
        public IObservable<bool> EnabledObs => Observable.Return(true);

        public void Execute(T command)
        {
            Executed.Add(command);
            execute_?.Invoke(command);
        }
    }
}
