/*
 * Decides when an automatic NC program may be run, stopped, paused or stepped, and moves each run
 * through a state machine of AutoControlRunStateTransition values. The constructor turns
 * status-topic events, workspace properties and external inputs into published observables, each
 * seeded with a current value. It combines them into the enable flags and mirrors the latest
 * values into the fields that the Send methods check. Changes to interpreter, motion, exec,
 * machine-on or run state call ProcessRunStatusChangeAsync, which moves Starting to Running and
 * detects a finished run or stop. A finished run syncs files back from the machine before going
 * Idle and unlocking the workspace; Dispose tears everything down.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellefen.Core;
using Bellefen.Service;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Interp;
using Serilog;

namespace Solsarel.Cnc.Machine.Automatic
{
    public class AutoController : ReactiveObject, IAutoController, IDisposable
    {
        private static readonly ILogger log_ = Log.ForContext<AutoController>();
        /// <summary>
        /// Status topics taken from the StatusService; the constructor throws if any one of the
        /// three is missing.
        /// </summary>
        private readonly MotionStatusTopic motion_;
        private readonly TaskStatusTopic task_;
        private readonly InterpStatusTopic interp_;

        private readonly IHomingStatusProvider homingStatus_;

        private readonly ICommandService command_;
        private readonly ICommandHandler<SyncRemoteCommand> syncCommandHandler_;
        private readonly MachineNcProgramWorkspace ncWorkspace_;
        private readonly IPreRunHandler preRunHandler_;
        private readonly IAutoRunLifecycleHandler runLifecycleHandler_;
        /// <summary>
        /// Machine input whose true value disables both Run and Step.
        /// </summary>
        private readonly IMachineInput<bool> runBlockInput_;

        /// <summary>
        /// True only while the motion, interp and task topics and the command service all report
        /// Ready; written by connectedTopicsObs and checked first by every Send method.
        /// </summary>
        private bool connected_;

        private readonly IDisposable cleanup_;
        private bool disposed_;
        /// <summary>
        /// Completion guard holding 0 or 1, set by compare-exchange in ProcessRunStatusChangeAsync
        /// and cleared by the sync callback, the catch block or ForceReset.
        /// </summary>
        private int runCompletionInProgress_;

        /// <summary>
        /// Last pipe-joined snapshot written by LogRunEnableEvaluation; it starts null, so the
        /// first evaluation is always logged.
        /// </summary>
        private string lastRunEnableState_;

        /// <summary>
        /// Both the current and the previous state start as Idle, so the seed of programStartedObs
        /// is a plain idle state.
        /// </summary>
        private AutoControlRunStateTransition programRunState_ = new AutoControlRunStateTransition(AutoControlRunState.Idle, AutoControlRunState.Idle);

        /// <summary>
        /// Latest value of runEnabledObs; SendRun reads this cached value and does not evaluate the
        /// conditions again.
        /// </summary>
        private bool runEnabled_;

        public bool RunEnabled
        {
            get { return runEnabled_; }
        }


        public IObservable<bool> RunEnabledObs { get; private set; }

        /// <summary>
        /// Set from stopEnabledObs before its subscribers receive the value.
        /// </summary>
        public bool StopEnabled { get; private set; }
        public IObservable<bool> StopEnabledObs { get; private set; }

        /// <summary>
        /// Latest value of pauseEnabledObs, read by SendPause.
        /// </summary>
        private bool pauseEnabled_;

        public IObservable<bool> PauseEnabled { get; private set; }

        /// <summary>
        /// Latest value of stepEnabledObs, read by SendStep.
        /// </summary>
        private bool stepEnabled_;

        public IObservable<bool> StepEnabled { get; private set; }

        /// <summary>
        /// Latest motion_.Paused value, written by motionPausedObs.
        /// </summary>
        public bool ControlPaused { get; private set; }

        public IObservable<bool> ControlPausedObs { get; private set; }
        /// <summary>
        /// True while the workspace has a restart active and is enabled, the same test
        /// RevertControlToMain makes.
        /// </summary>
        public IObservable<bool> RevertControlEnabled { get; private set; }

        /// <summary>
        /// Run type of the active document, or Main when there is no active document.
        /// </summary>
        public NcProgramRunType RunType { get; private set; }

        public IObservable<NcProgramRunType> RunTypeObs { get; private set; }

        public AutoControlRunStateTransition ProgramRunState
        {
            get => programRunState_;
            private set
            {
                // ReactiveUI raises PropertyChanged here, which feeds programStartedObs and
                // through it calls ProcessRunStatusChangeAsync again, so every assignment can
                // re-enter the run state logic at once.
                this.RaiseAndSetIfChanged(ref programRunState_, value);
            }
        }

        public IObservable<AutoControlRunStateTransition> ProgramRunStateObs { get; private set; }

        /// <summary>
        /// runLifecycleHandler and jogActivity are optional; preRunHandler may also be null, in
        /// which case SendRun skips the pre-run check.
        /// </summary>
        public AutoController(
            StatusService status, 
            ICommandService command, 
            IHomingStatusProvider homingStatus,
            MachineNcProgramWorkspace ncWorkspace,
            ICommandHandler<SyncRemoteCommand> syncCommandHandler,
            IPreRunHandler preRunHandler,
            IMachineInput<bool> runBlockInput,
            IAutoRunLifecycleHandler runLifecycleHandler = null,
            JogActivityStatus jogActivity = null)
        {
            // The null-conditional combined with ?? makes a null status throw
            // ArgumentNullException naming status, rather than a NullReferenceException.
            motion_ = status?.MotionStatusTopic ??
                throw new ArgumentNullException(nameof(status));
            interp_ = status?.InterpStatusTopic ??
                throw new ArgumentNullException(nameof(status));
            task_ = status?.TaskStatusTopic ??
                throw new ArgumentNullException(nameof(status));

            command_ = command ??
                throw new ArgumentNullException(nameof(command));
            homingStatus_ = homingStatus ??
                throw new ArgumentNullException(nameof(homingStatus));
            ncWorkspace_ = ncWorkspace ??
                throw new ArgumentNullException(nameof(ncWorkspace));
            syncCommandHandler_ = syncCommandHandler ??
                throw new ArgumentNullException(nameof(syncCommandHandler));
            preRunHandler_ = preRunHandler;
            runLifecycleHandler_ = runLifecycleHandler;
            runBlockInput_ = runBlockInput ??
                throw new ArgumentNullException(nameof(runBlockInput));

            // Observable.Publish with a seed multicasts through a BehaviorSubject, so every
            // subscriber at once gets the latest value; all the Publish calls below rely on this.
            // The seed is connected_ as it stands now, which is false, while StartWith pushes the
            // real readiness on connection.
            var connectedTopicsObs = Observable.Publish(this.WhenAnyValue(
                x => x.motion_.Ready,
                x => x.interp_.Ready,
                x => x.task_.Ready,
                x => x.command_.Ready,
                (m, i, t, c) => m && i && t && c)
                .Do(x => connected_ = x)
                .StartWith(
                    motion_.Ready && 
                    interp_.Ready &&
                    task_.Ready &&
                    command_.Ready)
                .ObserveOn(Scheduler.Immediate),
                connected_);

            // True while the task state is On and all topics are connected. CombineLatest emits
            // only after the first TaskStateChanged event, so until then subscribers see the seed.
            // DistinctUntilChanged limits the side effect to each change of value.
            var machineOnObs = Observable.Publish(Observable.FromEventPattern(
                h => task_.TaskStateChanged += h,
                h => task_.TaskStateChanged -= h)
                .Select(_ => task_.TaskState == TaskState.On)
                .CombineLatest(connectedTopicsObs, (tskState, rdy) => tskState && rdy)
                .DistinctUntilChanged()
                .ObserveOn(Scheduler.Immediate)
                .Do(started => 
                {
                    // Each time the machine comes on, the run state goes back to Idle/Idle and the
                    // workspace is unlocked, so a lock left from an earlier run is released.
                    if (started)
                    {
                        ProgramRunState = new AutoControlRunStateTransition(AutoControlRunState.Idle, AutoControlRunState.Idle);
                        ncWorkspace_.Unlock();
                    }
                    }),
                task_.TaskState == TaskState.On && connected_);
            // Emits the task exec state on each ExecStateChanged event, seeded with the current
            // value.
            var execStateObs = Observable.Publish(
                Observable.FromEventPattern(
                    h => task_.ExecStateChanged += h,
                    h => task_.ExecStateChanged -= h)
                .Select(_ => task_.ExecState)
                .ObserveOn(Scheduler.Immediate),
                task_.ExecState);

            // Emits the task mode on each TaskModeChanged event; only pauseEnabledObs uses it.
            var taskModeObs = Observable.Publish(
                Observable.FromEventPattern(
                    h => task_.TaskModeChanged += h,
                    h => task_.TaskModeChanged -= h)
                .Select(_ => task_.TaskMode)
                .ObserveOn(Scheduler.Immediate),
                task_.TaskMode);

            // Recomputes whether the controller's file is the active document whenever either side
            // changes; both sources are mapped to true so they merge as plain triggers.
            var taskFileObs = Observable.Publish(
                Observable.Merge(
                    Observable.FromEventPattern(
                        h => task_.FileChanged += h,
                        h => task_.FileChanged -= h)
                        .Select(_ => true),
                    this.WhenAnyValue(x => x.ncWorkspace_.ActiveDocument)
                        .Select(_ => true))
                    .Select(_ => ControllerFileMatchesActiveDocument())
                    .ObserveOn(Scheduler.Immediate),
                ControllerFileMatchesActiveDocument());

            var interpStateObs = Observable.Publish(
                Observable.FromEventPattern(
                    h => interp_.StateChanged += h,
                    h => interp_.StateChanged -= h)
                .Select(_ => interp_.State)
                .ObserveOn(Scheduler.Immediate),
                interp_.State);

            // One shared subscription to MotionProcessingStatusChanged feeds both motionStateObs
            // and motionPausedObs. It has no seed, so those two rely on their own seeds until the
            // first event.
            var motionMsgObs = Observable.Publish(
                Observable.FromEventPattern(
                    h => motion_.MotionProcessingStatusChanged += h,
                    h => motion_.MotionProcessingStatusChanged -= h)
                .ObserveOn(Scheduler.Immediate));

            var motionStateObs = Observable.Publish(
                motionMsgObs
                    .Select(_ => motion_.State)
                    .ObserveOn(Scheduler.Immediate),
                motion_.State);

            // ControlPaused is written in Do, before the value reaches subscribers, so the
            // property is already current when they run.
            var motionPausedObs = Observable.Publish(
                motionMsgObs
                    .Select(_ => motion_.Paused)
                    .Do(x => ControlPaused = x)
                    .ObserveOn(Scheduler.Immediate),
                ControlPaused);
            ControlPausedObs = motionPausedObs;

            // Emits each distinct ProgramRunState and logs it; it is exposed as ProgramRunStateObs
            // and feeds the run and step conditions and the refresh trigger.
            var programStartedObs = Observable.Publish(
                this.WhenAnyValue(x => x.ProgramRunState)
                .ObserveOn(Scheduler.Immediate)
                .DistinctUntilChanged()
                .Do(x => log_.Debug(
                    "Auto run state changed Current={Current} Previous={Previous}",
                    x.CurrentState,
                    x.PreviousState)),
                ProgramRunState);
            ProgramRunStateObs = programStartedObs;

            // Any change in one of these five sources triggers a refresh; the values are
            // discarded. Each source is seeded, so subscribing here runs
            // ProcessRunStatusChangeAsync at once for each seed.
            var programStateRefreshObs = Observable.Merge(
                interpStateObs.Select(_ => false),
                motionStateObs.Select(_ => false),
                machineOnObs.Select(_ => false),
                programStartedObs.Select(_ => false),
                execStateObs.Select(_ => false)
                )
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(async _ => await ProcessRunStatusChangeAsync());

            // Without a jog activity status, jogging is treated as never active.
            var jogActivityObs = jogActivity?.AnyJogActiveObs ??
                Observable.Return(false);

            // Run is enabled only when every listed input allows it; all ten sources must have
            // emitted before CombineLatest evaluates anything.
            var runEnabledObs = Observable.Publish(
                Observable.CombineLatest(
                    machineOnObs,
                    taskFileObs,
                    interpStateObs,
                    motionPausedObs,
                    homingStatus_.AllAxesHomedObs,
                    motionStateObs,
                    syncCommandHandler_.EnabledObs,
                    runBlockInput_.ValueObs,
                    programStartedObs,
                    jogActivityObs,
                    (tState, tFile, iState, paused, homed, mState, sync, blocked, runState, jogging) =>
                    {
                        // A pause relaxes two checks: with paused true, a file mismatch or a
                        // motion error no longer blocks. Example: run state Running, interp
                        // Waiting, paused true, motion Error, file mismatch, homed, sync on, not
                        // blocked, not jogging gives true, allowing a resume; the same with paused
                        // false gives false.
                        var enabled = (tState &&
                            (iState == InterpState.Idle ||
                            iState == InterpState.Waiting) &&
                            (tFile || paused) &&
                            (mState != RcsStatus.Error || paused)) &&
                            homed &&
                            sync &&
                            !blocked &&
                            !jogging &&
                            (runState.CurrentState == AutoControlRunState.Idle ||
                                runState.CurrentState == AutoControlRunState.Paused ||
                                ((runState.CurrentState == AutoControlRunState.Running ||
                                  runState.CurrentState == AutoControlRunState.RunningRestart) &&
                                 paused));
                        // Called on every evaluation; the method itself drops repeats.
                        LogRunEnableEvaluation(
                            enabled,
                            tState,
                            tFile,
                            iState,
                            paused,
                            homed,
                            mState,
                            sync,
                            blocked,
                            runState,
                            jogging);
                        return enabled;
                    })
                .Do(x => runEnabled_ = x)
                .ObserveOn(Scheduler.Immediate),
                runEnabled_);

            RunEnabledObs = runEnabledObs;

            // Same conditions as Run except that the run state must be Idle or Paused; a paused
            // Running or RunningRestart state, which Run accepts for resume, does not enable Step.
            var stepEnabledObs = Observable.Publish(
                Observable.CombineLatest(
                    machineOnObs,
                    taskFileObs,
                    interpStateObs,
                    motionPausedObs,
                    homingStatus_.AllAxesHomedObs,
                    motionStateObs,
                    syncCommandHandler_.EnabledObs,
                    runBlockInput_.ValueObs,
                    programStartedObs,
                    jogActivityObs,
                    (tState, tFile, iState, paused, homed, mState, sync, blocked, runState, jogging) =>
                    {
                        return (tState &&
                            (iState == InterpState.Idle ||
                            iState == InterpState.Waiting) &&
                            (tFile || paused) &&
                            (mState != RcsStatus.Error || paused)) &&
                            homed &&
                            sync &&
                            !blocked &&
                            !jogging &&
                            (runState.CurrentState == AutoControlRunState.Idle ||
                                runState.CurrentState == AutoControlRunState.Paused);
                    })
                    .Do(x => stepEnabled_ = x)
                    .ObserveOn(Scheduler.Immediate),
                stepEnabled_);

            StepEnabled = stepEnabledObs;

            var pauseEnabledObs = Observable.Publish(
                Observable.CombineLatest(
                    machineOnObs,
                    taskModeObs,
                    interpStateObs,
                    motionPausedObs,
                    (tState, tMode, iState, paused) =>
                    {
                        // Pause needs the machine on, a task mode other than Manual, a busy
                        // interpreter and motion not already paused.
                        return tState && 
                            tMode != TaskMode.Manual && 
                            iState != InterpState.Idle &&
                            !paused;
                    })
                    .Do(x => pauseEnabled_ = x)
                    .ObserveOn(Scheduler.Immediate),
                pauseEnabled_);

            PauseEnabled = pauseEnabledObs;

            // Stop is enabled whenever the machine is on and either motion reports Error or the
            // interpreter is not Idle, whatever the run state.
            var stopEnabledObs = Observable.Publish(
                Observable.CombineLatest(
                    machineOnObs,
                    interpStateObs,
                    motionStateObs,
                    (tState, iState, mState) =>
                        tState && (
                            mState == RcsStatus.Error ||
                            iState != InterpState.Idle))
                    .Do(x => StopEnabled = x)
                    .ObserveOn(Scheduler.Immediate),
                StopEnabled);

            StopEnabledObs = stopEnabledObs;

            // DistinctUntilChanged keeps repeated equal results of the two workspace properties
            // from emitting again.
            var restartControlEnabledObs = Observable.Publish(
                this.WhenAnyValue(x => x.ncWorkspace_.RestartIsActive, x => x.ncWorkspace_.Enabled,
                    (restart, enabled) => restart && enabled)
                .ObserveOn(Scheduler.Immediate)
                .DistinctUntilChanged(),
                ncWorkspace_.RestartIsActive && ncWorkspace_.Enabled);

            RevertControlEnabled = restartControlEnabledObs;

            // Emits the active document's run type, or Main when there is no document, and caches
            // it in RunType.
            var runTypeObs = Observable.Publish(
                this.WhenAnyValue(x => x.ncWorkspace_.ActiveDocument)
                .Select(x => x?.RunType ?? NcProgramRunType.Main)
                .Do(x => RunType = x)
                .ObserveOn(Scheduler.Immediate),
                RunType);
            RunTypeObs = runTypeObs;

            // Connect starts each published chain; chains that subscribed before their source was
            // connected still receive the seed. All connections and the refresh subscription go
            // into one CompositeDisposable for Dispose.
            var disposable = new CompositeDisposable();
            disposable.Add(connectedTopicsObs.Connect());
            disposable.Add(machineOnObs.Connect());
            disposable.Add(taskModeObs.Connect());
            disposable.Add(taskFileObs.Connect());
            disposable.Add(interpStateObs.Connect());
            disposable.Add(motionMsgObs.Connect());
            disposable.Add(motionStateObs.Connect());
            disposable.Add(motionPausedObs.Connect());
            disposable.Add(runEnabledObs.Connect());
            disposable.Add(stepEnabledObs.Connect());
            disposable.Add(pauseEnabledObs.Connect());
            disposable.Add(stopEnabledObs.Connect());
            disposable.Add(restartControlEnabledObs.Connect());
            disposable.Add(runTypeObs.Connect());
            disposable.Add(programStartedObs.Connect());
            disposable.Add(execStateObs.Connect());
            disposable.Add(programStateRefreshObs);

            cleanup_ = disposable;
        }

        /// <summary>
        /// Logs the inputs and result of the run condition at Debug level, but only when the
        /// snapshot differs from the last one logged.
        /// </summary>
        private void LogRunEnableEvaluation(
            bool enabled,
            bool tState,
            bool tFile,
            InterpState iState,
            bool paused,
            bool homed,
            RcsStatus mState,
            bool sync,
            bool blocked,
            AutoControlRunStateTransition runState,
            bool jogging)
        {
            // The snapshot joins all eleven values with pipes, so a change in any one of them
            // counts as a new state.
            var state = string.Format(
                "{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}",
                enabled,
                tState,
                tFile,
                iState,
                paused,
                homed,
                mState,
                sync,
                blocked,
                runState.CurrentState,
                jogging);
            if (state == lastRunEnableState_)
            {
                return;
            }

            lastRunEnableState_ = state;
            log_.Debug(
                "Auto run availability evaluated Enabled={Enabled} TaskOn={TaskOn} FileMatches={FileMatches} InterpState={InterpState} Paused={Paused} AllAxesHomed={AllAxesHomed} MotionState={MotionState} SyncEnabled={SyncEnabled} RunBlocked={RunBlocked} RunState={RunState} Jogging={Jogging}",
                enabled,
                tState,
                tFile,
                iState,
                paused,
                homed,
                mState,
                sync,
                blocked,
                runState.CurrentState,
                jogging);
        }

        /// <summary>
        /// True when a started run has finished: auto mode, task on, exec Done or Waiting, motion
        /// not paused, interpreter Idle, motion Exec or Done, and run state Running or
        /// RunningRestart. Starting states are excluded, so a run that has not yet left Idle cannot
        /// be taken as finished.
        /// </summary>
        private bool AutoProgramCompleted()
        {
            if (task_.TaskMode == TaskMode.Auto &&
                task_.TaskState == TaskState.On &&
                (task_.ExecState == TaskExecState.Done ||
                 task_.ExecState == TaskExecState.Waiting) &&
                motion_.Paused == false &&
                interp_.State == InterpState.Idle &&
                (motion_.State == RcsStatus.Exec ||
                 motion_.State == RcsStatus.Done) &&
                (ProgramRunState.CurrentState ==
                    AutoControlRunState.Running ||
                 ProgramRunState.CurrentState ==
                    AutoControlRunState.RunningRestart))
            {                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reacts to each status refresh. A finished run or a stop that has settled either goes
        /// through completion or straight to Idle, then a Starting state is moved to Running once
        /// the controller shows activity. Assignments to ProgramRunState can call this method again
        /// before it returns.
        /// </summary>
        private async Task ProcessRunStatusChangeAsync()
        {
            if (AutoProgramCompleted() ||
                AutoStopDetected())
            {
                // The document is captured now, so the sync callback sees this document's run type
                // even if the workspace changes later.
                var active = ncWorkspace_.ActiveDocument;
                // Completion with sync happens only when a document is active and the workspace is
                // locked; otherwise the state just drops to Idle.
                if (active != null &&
                    ncWorkspace_.Locked)
                {
                    // Only the first caller to move the guard from 0 to 1 goes on; nested or
                    // concurrent calls return here until the guard is cleared.
                    if (Interlocked.CompareExchange(
                        ref runCompletionInProgress_,
                        1,
                        0) != 0)
                    {
                        return;
                    }

                    log_.Information(
                        "Auto run completion detected RunState={RunState} InterpState={InterpState} ExecState={ExecState} MotionState={MotionState}",
                        ProgramRunState.CurrentState,
                        interp_.State,
                        task_.ExecState,
                        motion_.State);
                    // CompletedIsSynchronizing is neither Running nor Stopped, so a nested call
                    // cannot detect completion again. It is neither Idle nor Paused, so Run and
                    // Step stay disabled during the sync.
                    ProgramRunState = new AutoControlRunStateTransition(
                        AutoControlRunState.CompletedIsSynchronizing,
                        ProgramRunState.CurrentState);

                    try
                    {
                        if (runLifecycleHandler_ != null)
                        {
                            // The lifecycle handler finishes before the files are synced from the
                            // machine.
                            await runLifecycleHandler_.RunFinishedAsync();
                        }

                        // The callback runs once the sync ends, whatever syncResult is; only then
                        // does the run state return to Idle and the guard clear.
                        syncCommandHandler_.Execute(new SyncRemoteCommand(
                            SyncRemoteDirection.FromMachine,
                            (syncResult) =>
                            {
                                ProgramRunState = new AutoControlRunStateTransition(
                                    AutoControlRunState.Idle,
                                    ProgramRunState.CurrentState);
                                // A run of a non-Main document returns the workspace to the main
                                // program before unlocking.
                                if (active.RunType != NcProgramRunType.Main)
                                {
                                    ncWorkspace_.RevertToMain(null);
                                }
                                ncWorkspace_.Unlock();
                                Interlocked.Exchange(ref runCompletionInProgress_, 0);
                            }));
                    }
                    catch
                    {
                        // If the handler or Execute throws, the state, lock and guard are reset
                        // before the exception is rethrown, so completion can be detected again.
                        ProgramRunState = new AutoControlRunStateTransition(
                            AutoControlRunState.Idle,
                            ProgramRunState.CurrentState);
                        ncWorkspace_.Unlock();
                        Interlocked.Exchange(ref runCompletionInProgress_, 0);
                        throw;
                    }
                }
                else
                {
                    // Without an active document or a lock there is nothing to sync, so a finished
                    // run or stop goes straight to Idle.
                    ProgramRunState = new AutoControlRunStateTransition(
                        AutoControlRunState.Idle,
                        ProgramRunState.CurrentState);
                }
            }

            // A Starting state stays until the controller shows activity. Example: after SendRun
            // sets Starting, an interp state other than Idle, or an exec state other than Done or
            // Waiting, moves it to Running for a Main document, or to RunningRestart otherwise.
            if (ProgramRunState.CurrentState == AutoControlRunState.Starting ||
                ProgramRunState.CurrentState == AutoControlRunState.StartingRestart)
            {
                if (interp_.State != InterpState.Idle ||
                    (task_.ExecState != TaskExecState.Done &&
                     task_.ExecState != TaskExecState.Waiting))
                {
                    ProgramRunState = new AutoControlRunStateTransition(
                        ncWorkspace_.ActiveDocument.RunType ==
                            NcProgramRunType.Main ?
                            AutoControlRunState.Running :
                            AutoControlRunState.RunningRestart,
                        ProgramRunState.CurrentState);
                }
            }
        }


        /// <summary>
        /// True when a stop requested by SendStop has settled: run state Stopped, interpreter Idle,
        /// motion Exec or Done, and exec Done or Waiting. ProcessRunStatusChangeAsync then handles
        /// it like a finished run.
        /// </summary>
        private bool AutoStopDetected()
        {
            if (ProgramRunState.CurrentState == AutoControlRunState.Stopped &&
                interp_.State == InterpState.Idle &&
                (motion_.State == RcsStatus.Exec ||
                 motion_.State == RcsStatus.Done) &&
                (task_.ExecState == TaskExecState.Done ||
                 task_.ExecState == TaskExecState.Waiting))
            {                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both paths go through the same normalization and are compared ordinally, ignoring case;
        /// an empty or whitespace path on either side gives false. Example: " prog.ngc" on the
        /// controller and "PROG.NGC" in the document match after trimming.
        /// </summary>
        private bool ControllerFileMatchesActiveDocument()
        {
            var controllerFile = NormalizeControllerFilePath(task_.File);
            var activeFile = NormalizeControllerFilePath(
                ncWorkspace_.ActiveDocument?.InterpMainFile?.RemotePath);

            return !string.IsNullOrWhiteSpace(controllerFile) &&
                !string.IsNullOrWhiteSpace(activeFile) &&
                string.Equals(
                    controllerFile,
                    activeFile,
                    StringComparison.OrdinalIgnoreCase);
        }

        private static string NormalizeControllerFilePath(string path)
        {
            // Null and whitespace collapse to an empty string, which
            // ControllerFileMatchesActiveDocument treats as no file.
            return string.IsNullOrWhiteSpace(path) ?
                string.Empty :
                path.Trim().NormalizeFileSlashes();
        }

        /// <summary>
        /// Clears the completion guard, sets Idle and unlocks the workspace, whatever state or sync
        /// is in progress.
        /// </summary>
        public void ForceReset()
        {
            Interlocked.Exchange(ref runCompletionInProgress_, 0);
            ProgramRunState = new AutoControlRunStateTransition(
                AutoControlRunState.Idle,
                ProgramRunState.CurrentState);
            ncWorkspace_.Unlock();
        }

        /// <summary>
        /// async void, so callers cannot await it. A paused task is resumed directly; otherwise the
        /// program is synced to the machine, prepared, switched to auto mode and run from
        /// lineNumber through nested command callbacks.
        /// </summary>
        public async void SendRun(int lineNumber)
        {
            if (!connected_ || !runEnabled_)
            {
                return;
            }

            // A paused task is resumed without the file-match or pre-run checks, and the state
            // goes straight to Running or RunningRestart.
            if (task_.TaskPaused > 0)
            {
                var next = ncWorkspace_.ActiveDocument.RunType ==
                    NcProgramRunType.Main ?
                    AutoControlRunState.Running :
                    AutoControlRunState.RunningRestart;

                ProgramRunState = new AutoControlRunStateTransition(
                    next,
                    ProgramRunState.CurrentState);

                command_.SendEmcTaskPlanResume(null, 0, "execute");
            }
            else
            {
                // A fresh run also requires the controller file to match the active document, even
                // when runEnabled_ allowed a paused run.
                if (!ControllerFileMatchesActiveDocument())
                {
                    return;
                }

                if (preRunHandler_ != null &&
                    !preRunHandler_.CheckBeforeRun(ncWorkspace_.ActiveDocument))
                {
                    return;
                }

                // Setting Starting before the sync makes Run and Step disabled until the attempt
                // ends, since their conditions exclude Starting states.
                var next = ncWorkspace_.ActiveDocument.RunType ==
                    NcProgramRunType.Main ?
                    AutoControlRunState.Starting :
                    AutoControlRunState.StartingRestart;

                ProgramRunState = new AutoControlRunStateTransition(
                    next,
                    ProgramRunState.CurrentState);

                // Captured before the sync so the context paths come from the document that was
                // run, not whatever is active when the callback fires.
                var runProgram = ncWorkspace_.ActiveDocument;
                syncCommandHandler_.Execute(
                    new SyncRemoteCommand(
                        SyncRemoteDirection.ToMachine,
                        async syncResult =>
                        {
                            if (syncResult == SyncResult.Success)
                            {
                                // The context holds the remote main file path and the remote
                                // subroutine paths; both may be null when the document lacks them.
                                var context = new TpShadowRunContext(
                                    runProgram?.InterpMainFile?.RemotePath,
                                    runProgram?.SubroutineFiles?.Select(
                                        file => file.RemotePath));
                                // Without a lifecycle handler the run counts as prepared.
                                var prepareRun = runLifecycleHandler_ == null ||
                                    await runLifecycleHandler_.PrepareRunAsync(context);
                                if (prepareRun)
                                {
                                    // Auto mode must be confirmed Done before the plan run is
                                    // sent; the run is chained inside this callback.
                                    command_.SendEmcTaskSetMode(
                                        TaskMode.Auto,
                                        async (modeargs) =>
                                        {
                                            if (modeargs.CommandStatus ==
                                                    CommandStatusType.Done)
                                            {
                                                // The workspace is locked before the run is sent;
                                                // completion, a start failure, ForceReset or the
                                                // next machine-on unlocks it.
                                                ncWorkspace_.Lock();
                                                command_.SendEmcTaskPlanRun(
                                                    lineNumber,
                                                    async (runargs) =>
                                                    {
                                                        // Only a status other than Done and Fail takes this
                                                        // branch, where the state goes Idle and the
                                                        // workspace is unlocked; Done and Fail leave both as
                                                        // they are.
                                                        if (runargs.CommandStatus !=
                                                                CommandStatusType.Done &&
                                                            runargs.CommandStatus !=
                                                                CommandStatusType.Fail)
                                                        {
                                                            if (runLifecycleHandler_ != null)
                                                            {
                                                                await runLifecycleHandler_.RunStartFailedAsync();
                                                            }
                                                            // The new previous state is the stored previous
                                                            // state, not the current one.
                                                            ProgramRunState = new AutoControlRunStateTransition(
                                                                AutoControlRunState.Idle,
                                                                ProgramRunState.PreviousState);
                                                            ncWorkspace_.Unlock();
                                                        }
                                                    },
                                                    0,
                                                    "execute");
                                            }
                                            else if (modeargs.CommandStatus !=
                                                    CommandStatusType.Fail)
                                            {
                                                // A mode status other than Done and Fail is treated
                                                // as a failed start; the workspace was not locked
                                                // yet, so nothing is unlocked.
                                                if (runLifecycleHandler_ != null)
                                                {
                                                    await runLifecycleHandler_.RunStartFailedAsync();
                                                }
                                                ProgramRunState = new AutoControlRunStateTransition(
                                                    AutoControlRunState.Idle,
                                                    ProgramRunState.CurrentState);
                                            }
                                        }, 
                                        1000,
                                        "execute");
                                }
                                else
                                {
                                    // Preparation refused: the state goes Idle, keeping the stored
                                    // previous state, without calling RunStartFailedAsync.
                                    ProgramRunState = new AutoControlRunStateTransition(
                                        AutoControlRunState.Idle,
                                        ProgramRunState.PreviousState);
                                }
                            }
                            else
                            {
                                // Any sync result other than Success counts as a failed start.
                                if (runLifecycleHandler_ != null)
                                {
                                    await runLifecycleHandler_.RunStartFailedAsync();
                                }
                                ProgramRunState = new AutoControlRunStateTransition(
                                    AutoControlRunState.Idle,
                                    ProgramRunState.CurrentState);
                            }
                        }));
            }
        }

        /// <summary>
        /// Does nothing while already Stopping. Sets Stopping, sends three aborts, then Stopped,
        /// which AutoStopDetected later treats as a finished run.
        /// </summary>
        public void SendStop()
        {
            if (!connected_ || !StopEnabled ||
                ProgramRunState.CurrentState == AutoControlRunState.Stopping)
            {
                return;
            }
            

            ProgramRunState = new AutoControlRunStateTransition(
                AutoControlRunState.Stopping,
                ProgramRunState.CurrentState);

            // Two aborts are sent back to back, then a third after blocking the calling thread for
            // 150 ms.
            command_.SendTaskAbort(null, 0, "execute");
            command_.SendTaskAbort(null, 0, "execute");

            Thread.Sleep(150);
            command_.SendTaskAbort(null, 0, "execute");

            // Stopped is set right after the aborts are sent, without waiting for their results.
            ProgramRunState = new AutoControlRunStateTransition(
                AutoControlRunState.Stopped,
                ProgramRunState.CurrentState);
        }

        /// <summary>
        /// The pause is sent before the state becomes Paused; Paused then enables Run (as resume)
        /// and Step through their conditions.
        /// </summary>
        public void SendPause()
        {
            if (!connected_ || !pauseEnabled_)
            {
                return;
            }

            command_.SendEmcTaskPlanPause(null, 0, "execute");

            ProgramRunState = new AutoControlRunStateTransition(
                AutoControlRunState.Paused,
                ProgramRunState.CurrentState);
        }

        public void SendStep()
        {
            if (!connected_ || !stepEnabled_)
            {
                return;
            }

            // The mode change is sent without a callback, and the step is sent at once without
            // waiting for the mode change to finish.
            if (task_.TaskMode != TaskMode.Auto)
            {
                command_.SendEmcTaskSetMode(
                    TaskMode.Auto,
                    null,
                    0,
                    "execute");
            }

            command_.SendEmcTaskPlanStep(null, 0, "execute");
        }

        /// <summary>
        /// Applies the same test as RevertControlEnabled, so calls made while that flag is false
        /// are ignored.
        /// </summary>
        public void RevertControlToMain()
        {
            if (!ncWorkspace_.Enabled || !ncWorkspace_.RestartIsActive)
            {
                return;
            }

            ncWorkspace_.RevertToMain(null);
        }

        /// <summary>
        /// Disposing cleanup_ disconnects every published chain and the refresh subscription; the
        /// disposed_ flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
