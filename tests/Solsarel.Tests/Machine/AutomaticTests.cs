/*
 * Exercises automatic-mode parts on a MachineRig or on their own. One test preconverts a program
 * and runs it to the end while the light tower follows the controller state. Others check the
 * preconverter's remapping, the abort cause latch feeding machine health, and the trajectory
 * shadow capture flow. Private nested classes give fixed behaviour for the restart builder, error
 * handler, dialog service, shadow remote and shadow receiver, so outcomes can be asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Bellefen.Core;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Notifications;
using Solsarel.Cnc.Configuration;
using Solsarel.Core.Dialog;
using System.Linq;
using Solsarel.Cnc.Nc.Rs274;
using Solsarel.Core.Command;
using Solsarel.Core.Tasks;
using Solsarel.Core.Units;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    public class AutomaticTests
    {
        /// <summary>
        /// A preconverted program is written, opened through the workspace and run. Completion
        /// means the run state passed through Running and CompletedIsSynchronizing back to Idle,
        /// with the workspace unlocked.
        /// </summary>
        [Fact]
        public void Program_PreconvertedOpenedAndRunToItsEnd()
        {
            using var rig = new MachineRig();
            var interp = new Rs274InterpFactory(rig.Units, rig.Mm, new Rs274InterpSettings(), new NcParameterInterpSynchronizer(rig.Parameters));
            var errors = new Errors();
            // ncDir is the local side of the NC workspace; NcWorkspaceConfig pairs it with
            // /home/machine/nc, the path the controller's task status is later expected to report.
            var ncDir = Directory.CreateDirectory(Path.Combine(rig.Folder, "local", "nc")).FullName;
            using var workspace = new MachineNcProgramWorkspace(rig.Schedulers, rig.Position, interp, rig.C.Command, rig.C.Status,
                new NcWorkspaceConfig(ncDir, "/home/machine/nc", Array.Empty<string>()), rig.RemoteSync, new NoRestart(), errors);
            using var auto = new AutoController(rig.C.Status, rig.C.Command, rig.Homing, workspace, rig.RemoteSync, null, new SoftwareBitInput());
            var lights = new LightTowerHalComponent();
            using var tower = new LightTowerController(rig.Schedulers, rig.C.Status, auto, lights, null);
            // Forcing Estop first gives the light tower a known fault state, red on and green off;
            // after power-on and homing the two lights are expected to swap.
            rig.C.SendCompleted(cb => rig.C.Command.SendEmcTaskSetState(TaskState.Estop, cb, 5000));
            Assert.Equal((true, false), (lights.RedLight.Value, lights.GreenLight.Value));
            rig.PowerOnHomed(TaskMode.Manual);
            Assert.Equal((false, true), (lights.RedLight.Value, lights.GreenLight.Value));
            var states = new List<AutoControlRunState>();
            // The subscription callback and the test thread both touch states, so additions are
            // made under a lock.
            auto.ProgramRunStateObs.Subscribe(s => { lock (states) states.Add(s.CurrentState); });

            // Index 2 is expected to hold the input's second line, M106 P0, so one line goes ahead
            // of the program's own here. That line also gains L1 and loses its spaces.
            var converted = new MachineNcPreconverter(interp, null).CheckAndConvertFile(
                new[] { "G21 G90", "M106 P0", "G0 X10 Y10", "G1 X20 F1000", "M2" }, false, CancellationToken.None, null);
            Assert.Equal("M106P0L1", converted.ConvertedContents[2]);

            var file = Path.Combine(Directory.CreateDirectory(Path.Combine(rig.Folder, "user")).FullName, "part.ngc");
            File.WriteAllLines(file, converted.ConvertedContents);
            // The file is written under user, yet the controller's task status is expected to name
            // it under /home/machine/nc.
            workspace.OpenProgram(file, converted.PostMetaData, CancellationToken.None, new Progress<BackgroundTaskProgress>());
            // RunEnabled turning true marks the program as loaded at the controller, and the run
            // below is sent only after that.
            ControllerConnection.WaitUntil(() => auto.RunEnabled, "program loaded at the controller");
            Assert.Equal("/home/machine/nc/part.ngc", rig.C.Status.TaskStatusTopic.File);

            auto.SendRun(0);

            ControllerConnection.WaitUntil(() => states.Contains(AutoControlRunState.Running)
                && auto.ProgramRunState.CurrentState == AutoControlRunState.Idle && !workspace.Locked, "run to its end");
            Assert.Contains(AutoControlRunState.CompletedIsSynchronizing, states);
            // X ends at 20 because the last motion line is G1 X20.
            Assert.Equal(20.0, rig.C.Status.MotionStatusTopic.Position.X);
            // Any MachineErrorMessageCommand raised during open or run would be stored by Errors
            // and fail this check.
            Assert.Empty(errors.Messages);
        }

        /// <summary>
        /// The probe_round_tube call should become G15.2, its four arguments mapped to X, P, D and
        /// Z and its comment kept. Other calls are uppercased without spaces, #4610 and #4608
        /// become the att-raph and att-feed HAL names, and two marker lines are added on top.
        /// </summary>
        [Fact]
        public void Preconverter_RemapsLegacyProbeCallsAndAttachmentVariablesOnce()
        {
            var interp = new Rs274InterpFactory(new DefaultUnitDetailProvider(), DefaultUnitDetailProvider.Millimeter,
                new Rs274InterpSettings(), new NcParameterInterpSynchronizer(new NcParameterManager()));
            var preconverter = new MachineNcPreconverter(interp, null);

            var converted = preconverter.CheckAndConvertFile(new[]
            {
                "o<probe_round_tube> call [50] [1] [#<_hal[d]>] [5] (tube)", "o<my_sub> call [1]", "G1 Z#4610 F#4608",
            }, false, CancellationToken.None, null);

            Assert.Equal(new[] { "(MACHINE_INT_CONV_1.0)", "(MACHINE_PROBE_REMAP_CONV_1.0)",
                "G15.2X[50]P[1]D[#<_HAL[D]>]Z[5](tube)", "O<MY_SUB>CALL[1]", "G1Z#<_hal[att-raph]>F#<_hal[att-feed]>" }, converted.ConvertedContents);
            // With the marker lines present, a second pass over the output is expected to report
            // FileContentsConverted false.
            Assert.False(preconverter.CheckAndConvertFile(converted.ConvertedContents, false, CancellationToken.None, null).FileContentsConverted);
        }

        /// <summary>
        /// An abort cause defined as Faulted and run-blocking should show as a single health issue,
        /// block runs, log its title and be acknowledged on the ack pin.
        /// </summary>
        [Fact]
        public void AbortCause_RaisesABlockingHealthIssueAndIsAcknowledged()
        {
            var cause = new AbortCauseHalComponent();
            using var rig = new MachineRig(new HalComponent[] { cause });
            var config = new MachineAbortCauseLatchConfig(new[]
            {
                new MachineAbortCauseDefinition(2, "torch-collision", "Torch collision", "torch-hit", details: "Check the torch",
                    healthSeverity: MachineAbortCauseHealthSeverity.Faulted, blocksRun: true),
            });
            using var log = new LoggingNotificationService(new BellefenNotificationService(rig.C.Messages));
            // NoDialogs throws on any dialog, so a coordinator that tried to show one would fail
            // the test.
            using var coordinator = new AbortCauseCoordinator(rig.Schedulers, cause, config, new NoDialogs(), log);
            using var health = new MachineHealthProvider(cause, config, null,
                new[] { new MachineCommunicationHealthSource("status", "Status", rig.C.Status, true) }, rig.C.Status.TaskStatusTopic);
            rig.C.PowerOn(TaskMode.Manual);
            // Health must read Ready with the latch synced before the coordinator starts, so the
            // issue seen later comes from the pin writes below.
            ControllerConnection.WaitUntil(() => cause.Synced && health.Current.OverallState == MachineHealthState.Ready, "healthy");
            coordinator.Start();

            // The latch reports cause 2 as the HAL remote service would.
            Pin(cause, "armed").Bit = true;
            // active and pending both carry 4, which the test expects to select the definition
            // with id 2.
            Pin(cause, "active").U32 = 4;
            Pin(cause, "pending").U32 = 4;
            // seq is written last, as 1, and the ack pin is later expected to read the same 1.
            Pin(cause, "seq").U32 = 1;

            var issue = Assert.Single(health.Current.ActiveIssues);
            Assert.Equal(("torch-collision", MachineHealthState.Fault), (issue.Key, health.Current.OverallState));
            Assert.True(health.RunBlockInput.Value);
            // The log records the definition's title, Torch collision, not its key
            // torch-collision.
            Assert.Equal("Torch collision", Assert.Single(log.History.Items).Message);
            Assert.Equal(1u, Pin(cause, "ack").U32);
        }

        /// <summary>
        /// An armed capture is prepared, finished and packed into one zip in a fresh temporary
        /// directory; the finally block deletes that directory whether the asserts pass or not.
        /// </summary>
        [Fact]
        public void TpShadowCapture_ArmedRunCapturedAndArchived()
        {
            var bundle = Directory.CreateTempSubdirectory("tp-shadow-").FullName;
            try
            {
                var remote = new ShadowRemote(bundle);
                using var capture = new TpShadowCaptureController(remote, new ShadowReceiver(bundle));
                // Arming comes before PrepareRunAsync, which is expected to return true and move
                // the state to Capturing.
                capture.ArmNextAutomaticRun(bundle);

                Assert.True(capture.PrepareRunAsync(new TpShadowRunContext("/home/machine/nc/part.ngc", new[] { "/home/machine/nc/sub.ngc" })).Result);
                Assert.Equal(TpShadowCaptureState.Capturing, capture.State);
                // Finishing makes ShadowReceiver write c1.trace and c1.manifest and the remote
                // write c1.evidence/machine.ini. The archive is expected to hold these plus
                // program.txt, and afterwards the bundle holds only c1.zip.
                capture.RunFinishedAsync().Wait();

                Assert.Equal(TpShadowCaptureState.Complete, capture.State);
                Assert.Equal(Path.Combine(bundle, "c1.zip"), capture.LastCapture.ArchivePath);
                using var zip = System.IO.Compression.ZipFile.OpenRead(capture.LastCapture.ArchivePath);
                Assert.Equal(new[] { "c1.manifest", "c1.trace", "evidence/machine.ini", "program.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
                Assert.Equal(new[] { Path.Combine(bundle, "c1.zip") }, Directory.GetFileSystemEntries(bundle));
                // ShadowRemote keeps the ControllerNcPath it was armed with, which is the main
                // program path given to PrepareRunAsync.
                Assert.Equal("/home/machine/nc/part.ngc", remote.ArmedProgram);
            }
            finally
            {
                Directory.Delete(bundle, true);
            }
        }

        /// <summary>
        /// Arming only records the program path, disarming always reports Closed, and evidence
        /// collection writes a one-line machine.ini into a captureId.evidence folder under the
        /// given bundle directory.
        /// </summary>
        private sealed class ShadowRemote : Solsarel.Cnc.Machine.Launching.ITpShadowRemoteControl
        {
            private readonly string bundle_;
            public ShadowRemote(string bundle) => bundle_ = bundle;
            public string ArmedProgram { get; private set; }
            public void StartAndArmTpShadow(TpShadowRunContext context) => ArmedProgram = context.ControllerNcPath;
            public Solsarel.Cnc.Machine.Launching.TpShadowDisarmResult DisarmTpShadow() => Solsarel.Cnc.Machine.Launching.TpShadowDisarmResult.Closed;
            public void CancelTpShadow() { }
            public void CollectTpShadowEvidence(string bundleDirectory, string captureId) =>
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(bundleDirectory, captureId + ".evidence")).FullName, "machine.ini"), "[EMC]");
        }

        /// <summary>
        /// The controller's side of the capture: the trace and manifest land in the bundle.
        /// </summary>
        private sealed class ShadowReceiver : ITpShadowReceiverFactory, ITpShadowReceiverSession
        {
            private readonly string bundle_;
            public ShadowReceiver(string bundle) => bundle_ = bundle;
            /// <summary>
            /// Create ignores its argument and returns this same object, so the session writes into
            /// the bundle given to the constructor.
            /// </summary>
            public ITpShadowReceiverSession Create(string bundleDirectory) => this;
            public System.Threading.Tasks.Task AttachAsync() => System.Threading.Tasks.Task.CompletedTask;
            /// <summary>
            /// Writes the trace and manifest at once and returns a capture with id c1 and
            /// disposition Complete pointing at them; the token is not read.
            /// </summary>
            public System.Threading.Tasks.Task<TpShadowReceivedCapture> WaitForCompletionAsync(CancellationToken cancellationToken)
            {
                File.WriteAllText(Path.Combine(bundle_, "c1.trace"), "trace");
                File.WriteAllText(Path.Combine(bundle_, "c1.manifest"), "manifest");
                return System.Threading.Tasks.Task.FromResult(new TpShadowReceivedCapture("c1", Path.Combine(bundle_, "c1.trace"),
                    Path.Combine(bundle_, "c1.manifest"), TpShadowCaptureDisposition.Complete, true, true, null, false));
            }
            public void Dispose() { }
        }

        /// <summary>
        /// Single throws unless exactly one pin has the name, so a misspelt or duplicated pin name
        /// fails the test.
        /// </summary>
        private static HalPin Pin(HalComponent component, string name) => component.Pins.Items.Single(p => p.Name == name);

        private sealed class NoDialogs : IDialogService
        {
            public DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor) => throw new InvalidOperationException("no dialog expected");
            public FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor) => throw new InvalidOperationException("no dialog expected");
        }

        /// <summary>
        /// Restart builder that returns NcInterpCode.Error with an empty restart image.
        /// </summary>
        private sealed class NoRestart : INcRestartBuilder
        {
            public NcInterpCode BuildRestartProgram(NcSelection restartSelection, NcProgram mainProgram, INcInterp interp, NcProgramRunType runType, out string[] restartImage)
            {
                restartImage = Array.Empty<string>();
                return NcInterpCode.Error;
            }
        }

        /// <summary>
        /// Collects the error text of each command it receives; Enabled is fixed at true.
        /// </summary>
        private sealed class Errors : ICommandHandler<MachineErrorMessageCommand>
        {
            public List<string> Messages { get; } = new List<string>();
            public bool Enabled => true;
            public IObservable<bool> EnabledObs => System.Reactive.Linq.Observable.Return(true);
            public void Execute(MachineErrorMessageCommand command) => Messages.Add(command.ErrorMessage);
        }
    }
}
