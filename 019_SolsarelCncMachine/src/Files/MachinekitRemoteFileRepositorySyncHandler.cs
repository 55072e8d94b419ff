/*
 * Runs a step-by-step synchronization between a local file repository and a remote machine
 * controller, driven by SyncRemoteCommand requests. Execute first checks that the motion,
 * interpreter and task status topics show an idle machine. SyncRemote then walks a state machine:
 * SyncRemoteExecuteCommand sends one controller command per state, and SyncCommandHandler, passed
 * as each command's completion callback, advances on RECEIVED or retries on failure. A FromRemote
 * request that arrives while the machine is busy is parked, then started later by a status-change
 * event or a delayed check. Enabled is false for the whole run; SyncFinish restores it, resets the
 * shared sync fields and notifies registered listeners, while counted diagnostics sessions switch
 * on extra logging and DiagnosticEvent notifications.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Core.Reactive;
using Bellefen.Core;
using Bellefen.Service;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Solsarel.Cnc.Machine.Files
{
    /// <summary>
    /// One sync run at a time is kept in the fields below, so the methods share and reset that
    /// state instead of passing it along. Execute, status events and the delayed check can all
    /// reach the same fields.
    /// </summary>
    public class MachinekitRemoteFileRepositorySyncHandler
        : ReactiveObject, ICommandHandler<SyncRemoteCommand>, IRemoteSyncDiagnostics, IDisposable
    {
        /// <summary>
        /// Steps of a run, in the order GetNextCommandState chains them. ToRemote goes
        /// ChangeToManualMode, SyncFilesToRemote, SyncToRemoteInterpInit, LoadToolTable and then,
        /// only when a task file was captured and is in the repository,
        /// SyncToRemoteChangeToAutoMode and TaskOpenFile. FromRemote goes ChangeToManualMode,
        /// FromRemoteCommandInterpSync and FromRemoteSyncFiles. Both paths end at
        /// SyncCompleteNoError.
        /// </summary>
        private enum SynchronizeState
        {
            Idle,
            // Common sync commands
            ChangeToManualMode,
            // To Remote sync
            SyncFilesToRemote,
            SyncToRemoteError,
            SyncToRemoteInterpInit,
            RemoteInitError,
            LoadToolTable,
            LoadToolTableError,
            SyncToRemoteChangeToAutoMode,
            TaskOpenFile,
            TaskOpenError,
            NoRemoteFile,
            // From Remote sync
            FromRemoteCommandInterpSync,
            FromRemoteSyncFiles,
            FromRemoteCommandSyncError,
            // Errors
            CommandNotReadyError,
            SyncCompleteNoError
        }

        private static readonly ILogger log_ = Log.ForContext<MachinekitRemoteFileRepositorySyncHandler>();

        /// <summary>
        /// Also read by the delayed-check continuation on a thread-pool thread, so that
        /// continuation does nothing after disposal.
        /// </summary>
        private bool disposed_ = false;
        /// <summary>
        /// Holds the status-change, Enabled and command-diagnostic subscriptions made in the
        /// constructor; Dispose releases them together.
        /// </summary>
        private readonly IDisposable cleanup_;
        /// <summary>
        /// Gets SyncToSend before a ToRemote run starts and SyncFromReceived after a successful
        /// FromRemote run. AddListener ignores duplicates, and nothing here removes entries.
        /// </summary>
        private readonly List<IRemoteSyncListener> listeners_ = new List<IRemoteSyncListener>();

        #region Fields

        private readonly ISchedulerProvider schedulerProvider_;

        private readonly RemoteFileRepository fileRepo_;
        private readonly ICommandService command_;

        /// <summary>
        /// syncStopwatch_ times the whole run, from SyncRemote to SyncFinish. syncStateStopwatch_
        /// is restarted whenever a new state begins, so it times only the current step.
        /// </summary>
        private readonly Stopwatch syncStopwatch_ = new Stopwatch();
        private readonly Stopwatch syncStateStopwatch_ = new Stopwatch();

        /// <summary>
        /// Current step of the run; SyncFinish puts it back to Idle.
        /// </summary>
        private SynchronizeState synchronizeState_;

        private bool enabled_;

        /// <summary>
        /// True while a FromRemote request is parked and waiting for the machine to become idle.
        /// SyncRemote clears it when the run actually starts, and SyncFinish clears it as well.
        /// </summary>
        private bool syncOnDone_ = false;
        /// <summary>
        /// Last wait snapshot that was logged, so the "waiting" message is written only when the
        /// combination of states changes, not on every status event.
        /// </summary>
        private string deferredSyncWaitState_;
        /// <summary>
        /// Completion callback of the running or parked request. InvokeCallback clears it once it
        /// has been delivered.
        /// </summary>
        private Action<SyncResult> callback_;
        /// <summary>
        /// nextSyncId_ is incremented atomically, so the first request gets 1. currentSyncId_ is 0
        /// when no run is active, and pendingSyncId_ is 0 when no request is parked.
        /// </summary>
        private int nextSyncId_;
        private int currentSyncId_;
        private int pendingSyncId_;
        /// <summary>
        /// Number of open BeginDetailedDiagnostics sessions; any value above 0 turns on detailed
        /// logging and events.
        /// </summary>
        private int detailedDiagnosticsSessionCount_;
        #region Sync Variables

        /// <summary>
        /// Task file captured in SyncToRemoteInterpInit and reopened in TaskOpenFile. Null means
        /// there is none, and SyncFinish clears it after every run.
        /// </summary>
        private string syncTaskFile_ = null;
        private SyncRemoteDirection syncRemoteDirection_;

        /// <summary>
        /// Consecutive failures of the current state's command; reaching 3 ends the run with
        /// SyncError.
        /// </summary>
        private int syncRetryCount_ = 0;
        #endregion
        #endregion
        #region Properties
        /// <summary>
        /// Goes false when a request is accepted or parked and back to true in SyncFinish. The
        /// setter raises a property change, which is what EnabledObs observes.
        /// </summary>
        public bool Enabled
        {
            get { return enabled_; }
            private set { this.RaiseAndSetIfChanged(ref enabled_, value); }
        }

        /// <summary>
        /// Hot stream of distinct Enabled values. Because it is published with a seed value, each
        /// new subscriber receives the latest value first.
        /// </summary>
        public IObservable<bool> EnabledObs { get; }

        public event EventHandler<RemoteSyncDiagnosticEventArgs> DiagnosticEvent;

        /// <summary>
        /// Uses Volatile.Read because the counter is changed with Interlocked from whatever thread
        /// opens or closes a session.
        /// </summary>
        private bool DetailedDiagnosticsEnabled => Volatile.Read(ref detailedDiagnosticsSessionCount_) > 0;
        #endregion
        #region Constructor
        /// <summary>
        /// The status service must expose all three topics. A null status, or any missing topic,
        /// throws ArgumentNullException naming status. The command service may or may not support
        /// diagnostics.
        /// </summary>
        public MachinekitRemoteFileRepositorySyncHandler(
            ISchedulerProvider schedulerProvider,
            ICommandService command,
            StatusService status,
            RemoteFileRepository fileRepo)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            command_ = command ?? throw new ArgumentNullException(nameof(command));
            // Null when the command service lacks the diagnostics interface. The event
            // subscription below and GetSnapshot both handle that case.
            commandDiagnostics_ = command as ICommandDiagnosticsProvider;
            statusDiagnostics_ = status;
            var motionStatus = status?.MotionStatusTopic;
            if (motionStatus == null)
            {
                throw new ArgumentNullException(nameof(status));
            }
            motion_ = motionStatus;

            var taskStatus = status?.TaskStatusTopic;
            if (taskStatus == null)
            {
                throw new ArgumentNullException(nameof(status));
            }
            task_ = taskStatus;

            var interpStatus = status?.InterpStatusTopic;
            if (interpStatus == null)
            {
                throw new ArgumentNullException(nameof(status));
            }
            interp_ = interpStatus;
            fileRepo_ = fileRepo ?? throw new ArgumentNullException(nameof(fileRepo));

            // Any change in motion processing, interpreter state or task exec state re-checks a
            // parked FromRemote request. TryStartDeferredSync returns at once when nothing is
            // parked, so these events cost little otherwise.
            var changedSubscription = Observable.FromEventPattern(h => motion_.MotionProcessingStatusChanged += h, h => motion_.MotionProcessingStatusChanged -= h)
                .Merge(Observable.FromEventPattern(h => interp_.StateChanged += h, h => interp_.StateChanged -= h))
                .Merge(Observable.FromEventPattern(h => task_.ExecStateChanged += h,h => task_.ExecStateChanged -= h))
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe(_ => TryStartDeferredSync("status-change"));

            // StartWith(Enabled) and Publish(Enabled) are evaluated here, while enabled_ is still
            // false. After Connect below, subscribers therefore see false and then the current
            // true, and DistinctUntilChanged suppresses repeats of a value.
            var enabledObs = this.WhenAnyValue(x => x.Enabled)
                .ObserveOn(schedulerProvider_.Immediate)
                .StartWith(Enabled)
                .DistinctUntilChanged()
                .Publish(Enabled);
            EnabledObs = enabledObs;
            // Set before Connect, so the first value WhenAnyValue reports on connection is already
            // true.
            Enabled = true;

            var diagnosticSubscription = commandDiagnostics_ == null
                ? Disposable.Empty
                : Observable.FromEventPattern<CommandDiagnosticEventArgs>(
                    h => commandDiagnostics_.CommandDiagnosticEvent += h,
                    h => commandDiagnostics_.CommandDiagnosticEvent -= h)
                    .Subscribe(e => CommandDiagnostics_CommandDiagnosticEvent(e.Sender, e.EventArgs));

            // Connect starts the shared Enabled subscription. All three subscriptions are released
            // together through cleanup_.
            var d = new CompositeDisposable();
            d.Add(enabledObs.Connect());
            d.Add(changedSubscription);
            d.Add(diagnosticSubscription);
            cleanup_ = d;
        }
        #endregion
        #region Service command objects

        private readonly ICommandDiagnosticsProvider commandDiagnostics_;
        private readonly ICommunicationDiagnosticsProvider statusDiagnostics_;
        private readonly MotionStatusTopic motion_;
        private readonly TaskStatusTopic task_;
        private readonly InterpStatusTopic interp_;
        #endregion

        #region Methods

        /// <summary>
        /// The counter is raised first, so DetailedDiagnosticsEnabled turns on immediately;
        /// sessions are also opened on the command and status providers when they support it. For
        /// example, two open handles give a count of 2, and disposing one leaves 1, which keeps
        /// diagnostics on. The returned handle closes the status session, then the command session,
        /// then decrements the count. Disposable.Create runs its action only once, so a repeated
        /// Dispose does not decrement twice.
        /// </summary>
        public IDisposable BeginDetailedDiagnostics()
        {
            IDisposable commandSession = null;
            IDisposable statusSession = null;
            Interlocked.Increment(ref detailedDiagnosticsSessionCount_);
            try
            {
                if (command_ is IDetailedDiagnosticsProvider commandProvider)
                {
                    commandSession = commandProvider.BeginDetailedDiagnostics();
                }

                if (statusDiagnostics_ is IDetailedDiagnosticsProvider statusProvider)
                {
                    statusSession = statusProvider.BeginDetailedDiagnostics();
                }

                // Sessions are closed in the reverse of the order in which they were opened.
                return Disposable.Create(() =>
                {
                    statusSession?.Dispose();
                    commandSession?.Dispose();
                    Interlocked.Decrement(ref detailedDiagnosticsSessionCount_);
                });
            }
            catch
            {
                // If opening a provider session throws, whatever was already opened and the count
                // increment are undone before the exception is rethrown.
                statusSession?.Dispose();
                commandSession?.Dispose();
                Interlocked.Decrement(ref detailedDiagnosticsSessionCount_);
                throw;
            }
        }

        public void AddListener(IRemoteSyncListener listener)
        {
            // Duplicates are detected with Contains, which uses Equals.
            if (!listeners_.Contains(listener))
            {
                listeners_.Add(listener);
            }
        }
        /// <summary>
        /// A null command is ignored and no callback is called. Otherwise there are three outcomes.
        /// If the handler is ready, the run starts synchronously on the caller's thread. A ToRemote
        /// request that is not ready is rejected at once with SyncError. A FromRemote request that
        /// is not ready is parked until the machine is idle. CanSync is also false while another
        /// run is active, because Enabled is false then.
        /// </summary>
        public void Execute(SyncRemoteCommand command)
        {
            if (command == null)
            {
                return;
            }

            // The id is drawn before the readiness check, so rejected and parked requests also
            // carry an id in logs and events.
            var syncId = Interlocked.Increment(ref nextSyncId_);
            var canSync = CanSync();
            if (DetailedDiagnosticsEnabled)
            {
                PublishDiagnostic(
                    syncId,
                    command.ExpectedChangeDirection,
                    RemoteSyncDiagnosticEventKind.Requested,
                    canSync ? "Accepted" : "Waiting",
                    0,
                    0,
                    $"Enabled={Enabled} CanSync={canSync}");
            }

            if (DetailedDiagnosticsEnabled)
            {
                log_.Information(
                    "Remote sync requested SyncId={SyncId} Direction={Direction} CanSync={CanSync} Enabled={Enabled} SyncOnDone={SyncOnDone}",
                    syncId,
                    command.ExpectedChangeDirection,
                    canSync,
                    Enabled,
                    syncOnDone_);
            }

            if (canSync)
            {
                // Disabled before SyncRemote, so any Execute call made during the run sees CanSync
                // false.
                Enabled = false;
                callback_ = command.Callback;
                SyncRemote(command.ExpectedChangeDirection, syncId);
            }
            else
            {
                var currentDirection = command.ExpectedChangeDirection;
                if (currentDirection == SyncRemoteDirection.ToRemote)
                {
                    log_.Warning(
                        "Remote sync rejected SyncId={SyncId} Direction={Direction} Reason={Reason}",
                        syncId,
                        command.ExpectedChangeDirection,
                        "CommandNotReady");
                    if (DetailedDiagnosticsEnabled)
                    {
                        PublishDiagnostic(
                            syncId,
                            command.ExpectedChangeDirection,
                            RemoteSyncDiagnosticEventKind.Rejected,
                            "CommandNotReady",
                            0,
                            0,
                            GetMachineStateDetail());
                    }
                    // This callback is never stored in callback_, so InvokeCallback leaves the
                    // stored callback of a running sync untouched.
                    InvokeCallback(command.Callback, SyncResult.SyncError);
                }
                else if (command.ExpectedChangeDirection == SyncRemoteDirection.FromRemote)
                {
                    // Parking a request: Enabled goes false so later requests are not accepted
                    // directly, and the callback and id wait in fields until TryStartDeferredSync
                    // calls SyncRemote.
                    Enabled = false;
                    callback_ = command.Callback;
                    syncOnDone_ = true;
                    pendingSyncId_ = syncId;

                    if (DetailedDiagnosticsEnabled)
                    {
                        PublishDiagnostic(
                            syncId,
                            command.ExpectedChangeDirection,
                            RemoteSyncDiagnosticEventKind.Deferred,
                            "WaitingForMachineIdle",
                            0,
                            0,
                            GetMachineStateDetail());
                    }

                    // Checked once immediately, in case the machine is already idle, and again
                    // after 50 ms, in case no status event arrives to trigger the start.
                    TryStartDeferredSync("request");
                    QueueDeferredSyncCheck();
                }
            }
        }

        public void ForceReset()
        {
            // Reported as a ToRemote error, so the receive listeners are not notified. The stored
            // callback is neither called nor cleared.
            SyncFinish(SyncRemoteDirection.ToRemote, SyncResult.SyncError);
        }

        public bool CanSync()
        {
            // Requires both that no run or parked request has disabled the handler and that the
            // machine is idle.
            return Enabled && CanSyncOnDone();
        }

        private bool CanSyncOnDone()
        {
            // Idle means motion is RCS_EXEC or RCS_DONE and the interpreter is INTERP_IDLE. For
            // example, RCS_DONE with INTERP_IDLE and TASK_EXEC_ERROR gives true, while any other
            // interpreter state gives false whatever the task state. Enabled is not consulted,
            // which is what lets a parked request start while Enabled is false.
            if ((motion_.State == RcsStatus.RCS_EXEC || motion_.State == RcsStatus.RCS_DONE)
                && interp_.State == InterpState.INTERP_IDLE)
            {
                return task_.ExecState == TaskExecState.TASK_EXEC_DONE
                    || task_.ExecState == TaskExecState.TASK_EXEC_ERROR;
            }

            return false;
        }

        /// <summary>
        /// Called from status events on the immediate scheduler, from the thread-pool delayed check
        /// and from Execute; source only labels the log line.
        /// </summary>
        private void TryStartDeferredSync(string source)
        {
            if (!syncOnDone_)
            {
                return;
            }

            if (!CanSyncOnDone())
            {
                // Joins the three states, Enabled and syncOnDone_ with '|' separators. It is
                // logged only when it differs from the last snapshot that was logged.
                var waitState = $"{motion_.State}|{interp_.State}|{task_.ExecState}|{Enabled}|{syncOnDone_}";
                if (deferredSyncWaitState_ != waitState)
                {
                    deferredSyncWaitState_ = waitState;
                    if (DetailedDiagnosticsEnabled)
                    {
                        log_.Debug(
                            "Deferred remote sync waiting SyncId={SyncId} Source={Source} Motion={Motion} Interp={Interp} TaskExec={TaskExec} Enabled={Enabled} SyncOnDone={SyncOnDone}",
                            pendingSyncId_,
                            source,
                            motion_.State,
                            interp_.State,
                            task_.ExecState,
                            Enabled,
                            syncOnDone_);
                    }
                }
                return;
            }

            // Cleared so the next parked request logs its first wait state.
            deferredSyncWaitState_ = null;
            if (DetailedDiagnosticsEnabled)
            {
                log_.Information(
                    "Deferred remote sync starting SyncId={SyncId} Source={Source} Motion={Motion} Interp={Interp} TaskExec={TaskExec}",
                    pendingSyncId_,
                    source,
                    motion_.State,
                    interp_.State,
                    task_.ExecState);
            }
            // SyncRemote clears syncOnDone_ and pendingSyncId_ before the first command is sent. A
            // later trigger therefore stops at the syncOnDone_ check.
            SyncRemote(SyncRemoteDirection.FromRemote, pendingSyncId_);
        }

        private void QueueDeferredSyncCheck()
        {
            // A single one-shot check 50 ms later on the default thread-pool scheduler; after
            // that, only status events start the parked sync.
            System.Threading.Tasks.Task.Delay(50).ContinueWith(_ =>
            {
                if (!disposed_)
                {
                    TryStartDeferredSync("delayed-check");
                }
            }, System.Threading.Tasks.TaskScheduler.Default);
        }

        /// <summary>
        /// Starts a run. When syncId is 0, a fresh id is drawn. The total stopwatch is restarted,
        /// and the per-state one is zeroed until the first state begins.
        /// </summary>
        private void SyncRemote(SyncRemoteDirection direction, int syncId)
        {
            currentSyncId_ = syncId == 0 ? Interlocked.Increment(ref nextSyncId_) : syncId;
            syncStopwatch_.Restart();
            syncStateStopwatch_.Reset();
            if (DetailedDiagnosticsEnabled)
            {
                log_.Information(
                    "Remote sync starting SyncId={SyncId} Direction={Direction}",
                    currentSyncId_,
                    direction);
            }
            if (DetailedDiagnosticsEnabled)
            {
                PublishDiagnostic(
                    currentSyncId_,
                    direction,
                    RemoteSyncDiagnosticEventKind.Started,
                    SynchronizeState.Idle.ToString(),
                    0,
                    0,
                    GetMachineStateDetail());
            }
            if (direction == SyncRemoteDirection.ToRemote)
            {
                // Listeners get SyncToSend synchronously, before any controller command for this
                // run is sent.
                SyncListenerSendFiles();
            }
            // Must be set before SyncCommandHandler(null), because GetNextCommandState branches on
            // the direction right after ChangeToManualMode.
            syncRemoteDirection_ = direction;
            syncOnDone_ = false;
            pendingSyncId_ = 0;
            SyncCommandHandler(null);
        }

        /// <summary>
        /// Drives the state machine. Null arguments start a run at the state after Idle, RECEIVED
        /// completes the current state and moves on, and ERROR, EXPIRED or RCS_UNKNOWN retry the
        /// same state. Any other status is ignored, which leaves the run waiting for a later
        /// callback. The file-sync steps also call this method directly, so consecutive local steps
        /// recurse inside one call stack.
        /// </summary>
        private void SyncCommandHandler(CommandStatusEventArgs commandStatusArgs)
        {
            if (commandStatusArgs == null)
            {
                syncRetryCount_ = 0;
                synchronizeState_ = GetNextCommandState(SynchronizeState.Idle);
                syncStateStopwatch_.Restart();
                if (DetailedDiagnosticsEnabled)
                {
                    log_.Debug(
                        "Remote sync state initialized SyncId={SyncId} State={State} Direction={Direction}",
                        currentSyncId_,
                        synchronizeState_,
                        syncRemoteDirection_);
                }
                if (DetailedDiagnosticsEnabled)
                {
                    PublishDiagnostic(
                        currentSyncId_,
                        syncRemoteDirection_,
                        RemoteSyncDiagnosticEventKind.StateStarted,
                        synchronizeState_.ToString(),
                        0,
                        0,
                        null);
                }
                SyncRemoteExecuteCommand(synchronizeState_);
            }
            else if (commandStatusArgs.CommandStatus == CommandStatusType.RECEIVED)
            {
                // Captured before the state changes, so the diagnostic reports the time of the
                // step that just finished.
                var completedStateElapsedMs = syncStateStopwatch_.ElapsedMilliseconds;
                if (DetailedDiagnosticsEnabled)
                {
                    log_.Debug(
                        "Remote sync command completed SyncId={SyncId} State={State} Direction={Direction} StateElapsedMs={StateElapsedMs}",
                        currentSyncId_,
                        synchronizeState_,
                        syncRemoteDirection_,
                        completedStateElapsedMs);
                }
                if (DetailedDiagnosticsEnabled)
                {
                    PublishDiagnostic(
                        currentSyncId_,
                        syncRemoteDirection_,
                        RemoteSyncDiagnosticEventKind.StateCompleted,
                        synchronizeState_.ToString(),
                        completedStateElapsedMs,
                        syncRetryCount_,
                        commandStatusArgs.CommandStatus.ToString());
                }
                // The retry count is per state, because each success resets it. For example, two
                // failures in ChangeToManualMode followed by a success, then two in LoadToolTable,
                // still lets the run continue.
                syncRetryCount_ = 0;
                synchronizeState_ = GetNextCommandState(synchronizeState_);
                if (synchronizeState_ == SynchronizeState.SyncCompleteNoError)
                {
                    // SyncFinish runs before the callback, so the callback already sees Enabled
                    // true and can issue a new request.
                    SyncFinish(syncRemoteDirection_, SyncResult.SyncSuccesful);
                    InvokeCallback(callback_, SyncResult.SyncSuccesful);
                }
                else
                {
                    syncStateStopwatch_.Restart();
                    if (DetailedDiagnosticsEnabled)
                    {
                        PublishDiagnostic(
                            currentSyncId_,
                            syncRemoteDirection_,
                            RemoteSyncDiagnosticEventKind.StateStarted,
                            synchronizeState_.ToString(),
                            0,
                            0,
                            null);
                    }
                    SyncRemoteExecuteCommand(synchronizeState_);
                }
            }
            else if (commandStatusArgs.CommandStatus == CommandStatusType.ERROR
                || commandStatusArgs.CommandStatus == CommandStatusType.EXPIRED
                || commandStatusArgs.CommandStatus == CommandStatusType.RCS_UNKNOWN)
            {
                syncRetryCount_++;
                log_.Warning(
                    "Remote sync command problem SyncId={SyncId} State={State} Direction={Direction} Status={Status} Retry={Retry} StateElapsedMs={StateElapsedMs}",
                    currentSyncId_,
                    synchronizeState_,
                    syncRemoteDirection_,
                    commandStatusArgs.CommandStatus,
                    syncRetryCount_,
                    syncStateStopwatch_.ElapsedMilliseconds);
                if (DetailedDiagnosticsEnabled)
                {
                    PublishDiagnostic(
                        currentSyncId_,
                        syncRemoteDirection_,
                        RemoteSyncDiagnosticEventKind.StateRetry,
                        synchronizeState_.ToString(),
                        syncStateStopwatch_.ElapsedMilliseconds,
                        syncRetryCount_,
                        commandStatusArgs.CommandStatus.ToString());
                }
                // The third failure of the same state ends the run. For example, EXPIRED, EXPIRED
                // and then ERROR delivers SyncError to the callback.
                if (syncRetryCount_ >= 3)
                {
                    SyncFinish(syncRemoteDirection_, SyncResult.SyncError);
                    InvokeCallback(callback_, SyncResult.SyncError);
                }
                else
                {
                    // Blocks whichever thread delivered the status for 150 ms before resending the
                    // same state's work.
                    System.Threading.Thread.Sleep(150);
                    SyncRemoteExecuteCommand(synchronizeState_);
                }
            }
        }

        /// <summary>
        /// A fixed transition table, except for two branches: one reads syncRemoteDirection_, the
        /// other reads syncTaskFile_ and the repository. Any state without a case maps back to
        /// Idle.
        /// </summary>
        private SynchronizeState GetNextCommandState(SynchronizeState currentState)
        {
            switch (currentState)
            {
                case SynchronizeState.Idle:
                    return SynchronizeState.ChangeToManualMode;
                case SynchronizeState.ChangeToManualMode:
                    if (syncRemoteDirection_ == SyncRemoteDirection.ToRemote)
                    {
                        return SynchronizeState.SyncFilesToRemote;
                    }
                    else
                    {
                        return SynchronizeState.FromRemoteCommandInterpSync;
                    }
                case SynchronizeState.SyncFilesToRemote:
                    return SynchronizeState.SyncToRemoteInterpInit;
                case SynchronizeState.SyncToRemoteInterpInit:
                    return SynchronizeState.LoadToolTable;
                case SynchronizeState.LoadToolTable:
                    // Auto mode and file open happen only when a task file was captured and is
                    // still in the repository; otherwise a ToRemote run ends after the tool table.
                    if (syncTaskFile_ != null && fileRepo_.RemoteFileExistsInRepo(syncTaskFile_))
                    {
                        return SynchronizeState.SyncToRemoteChangeToAutoMode;
                    }
                    else
                    {
                        return SynchronizeState.SyncCompleteNoError;
                    }
                case SynchronizeState.SyncToRemoteChangeToAutoMode:
                    return SynchronizeState.TaskOpenFile;
                case SynchronizeState.TaskOpenFile:
                    return SynchronizeState.SyncCompleteNoError;
                case SynchronizeState.FromRemoteCommandInterpSync:
                    return SynchronizeState.FromRemoteSyncFiles;
                case SynchronizeState.FromRemoteSyncFiles:
                    return SynchronizeState.SyncCompleteNoError;
                default:
                    return SynchronizeState.Idle;
            }
        }

        /// <summary>
        /// Issues the work for one state. Controller commands are sent with SyncCommandHandler as
        /// their callback. The two file-sync states run fileRepo_.Synchronize inline and report the
        /// result by calling SyncCommandHandler themselves. States without a case, such as Idle or
        /// SyncCompleteNoError, do nothing.
        /// </summary>
        private void SyncRemoteExecuteCommand(SynchronizeState currentState)
        {
            if (DetailedDiagnosticsEnabled)
            {
                log_.Debug(
                    "Remote sync executing SyncId={SyncId} State={State} Direction={Direction}",
                    currentSyncId_,
                    currentState,
                    syncRemoteDirection_);
            }

            switch (currentState)
            {
                case SynchronizeState.ChangeToManualMode:
                    command_.SendEmcTaskSetMode(TaskMode.TASK_MODE_MANUAL, SyncCommandHandler, 1000, "execute");
                    break;
                case SynchronizeState.SyncFilesToRemote:
                    {
                        // An exception from Synchronize becomes an ERROR status instead of
                        // escaping. It then goes through the same three-attempt retry as a command
                        // failure, and its full text becomes the diagnostic detail.
                        var result = CommandStatusType.RECEIVED;
                        var stopwatch = Stopwatch.StartNew();
                        string detail = null;
                        if (DetailedDiagnosticsEnabled)
                        {
                            PublishDiagnostic(currentSyncId_, SyncRemoteDirection.ToRemote, RemoteSyncDiagnosticEventKind.FileSyncStarted, currentState.ToString(), 0, 0, null);
                        }
                        try
                        {
                            fileRepo_.Synchronize();
                        }
                        catch (Exception e)
                        {
                            result = CommandStatusType.ERROR;
                            detail = e.ToString();
                        }
                        finally
                        {
                            stopwatch.Stop();
                            if (DetailedDiagnosticsEnabled)
                            {
                                log_.Information(
                                    "Remote file sync completed SyncId={SyncId} Direction={Direction} Status={Status} ElapsedMs={ElapsedMs}",
                                    currentSyncId_,
                                    SyncRemoteDirection.ToRemote,
                                    result,
                                    stopwatch.ElapsedMilliseconds);
                            }
                            if (DetailedDiagnosticsEnabled)
                            {
                                PublishDiagnostic(
                                    currentSyncId_,
                                    SyncRemoteDirection.ToRemote,
                                    RemoteSyncDiagnosticEventKind.FileSyncCompleted,
                                    currentState.ToString(),
                                    stopwatch.ElapsedMilliseconds,
                                    0,
                                    detail ?? result.ToString());
                            }
                        }
                        // Reported after the finally block, so the file-sync completion is logged
                        // before the state machine moves on or retries.
                        SyncCommandHandler(new CommandStatusEventArgs()
                        {
                            CommandStatus = result
                        });
                    }
                    break;
                case SynchronizeState.FromRemoteCommandInterpSync:
                    command_.SendEmcTaskPlanSynch(SyncCommandHandler, 1000, "execute");
                    break;
                case SynchronizeState.SyncToRemoteInterpInit:
                    // Captures the task file only if none is set for this run, so retries of this
                    // state keep the first value. Whitespace-only names count as none.
                    if (String.IsNullOrEmpty(syncTaskFile_))
                    {
                        syncTaskFile_ = !String.IsNullOrWhiteSpace(task_.File) ? task_.File : null;
                    }
                    command_.SendEmcTaskPlanInit(SyncCommandHandler, 3000, "execute");
                    break;
                case SynchronizeState.LoadToolTable:
                    command_.SendLoadToolTable(SyncCommandHandler, 3000);
                    break;
                case SynchronizeState.SyncToRemoteChangeToAutoMode:
                    command_.SendEmcTaskSetMode(TaskMode.TASK_MODE_AUTO, SyncCommandHandler, 1000, "execute");
                    break;
                case SynchronizeState.TaskOpenFile:
                    // syncTaskFile_ is non-null here, because TaskOpenFile is reached only through
                    // the LoadToolTable branch that checked it.
                    command_.SendEmcTaskPlanOpen(syncTaskFile_, SyncCommandHandler, 10000, "execute");
                    break;
                case SynchronizeState.FromRemoteSyncFiles:
                    {
                        // Same inline repository sync as the ToRemote step, with logs and events
                        // labelled FromRemote.
                        var result = CommandStatusType.RECEIVED;
                        var stopwatch = Stopwatch.StartNew();
                        string detail = null;
                        if (DetailedDiagnosticsEnabled)
                        {
                            PublishDiagnostic(currentSyncId_, SyncRemoteDirection.FromRemote, RemoteSyncDiagnosticEventKind.FileSyncStarted, currentState.ToString(), 0, 0, null);
                        }
                        try
                        {
                            fileRepo_.Synchronize();
                        }
                        catch (Exception e)
                        {
                            result = CommandStatusType.ERROR;
                            detail = e.ToString();
                        }
                        finally
                        {
                            stopwatch.Stop();
                            if (DetailedDiagnosticsEnabled)
                            {
                                log_.Information(
                                    "Remote file sync completed SyncId={SyncId} Direction={Direction} Status={Status} ElapsedMs={ElapsedMs}",
                                    currentSyncId_,
                                    SyncRemoteDirection.FromRemote,
                                    result,
                                    stopwatch.ElapsedMilliseconds);
                            }
                            if (DetailedDiagnosticsEnabled)
                            {
                                PublishDiagnostic(
                                    currentSyncId_,
                                    SyncRemoteDirection.FromRemote,
                                    RemoteSyncDiagnosticEventKind.FileSyncCompleted,
                                    currentState.ToString(),
                                    stopwatch.ElapsedMilliseconds,
                                    0,
                                    detail ?? result.ToString());
                            }
                        }
                        SyncCommandHandler(new CommandStatusEventArgs()
                        {
                            CommandStatus = result
                        });
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Ends a run after success, after failure, or through ForceReset. It does not call the
        /// request callback; callers do that afterwards. syncRetryCount_ is not reset here, so the
        /// final event reports 3 after a retry failure and 0 after a success.
        /// </summary>
        private void SyncFinish(SyncRemoteDirection direction, SyncResult result)
        {
            syncStopwatch_.Stop();
            // Id, state and elapsed time are captured before the fields below are reset, so the
            // Completed event still describes the run that ended.
            var diagnosticSyncId = currentSyncId_;
            var diagnosticState = synchronizeState_.ToString();
            var totalElapsedMs = syncStopwatch_.ElapsedMilliseconds;
            if (DetailedDiagnosticsEnabled)
            {
                log_.Information(
                    "Remote sync finished SyncId={SyncId} Direction={Direction} Result={Result} Enabled={Enabled} SyncOnDone={SyncOnDone} TotalElapsedMs={TotalElapsedMs}",
                    currentSyncId_,
                    direction,
                    result,
                    Enabled,
                    syncOnDone_,
                    syncStopwatch_.ElapsedMilliseconds);
            }
            // Clearing syncOnDone_ also means a parked FromRemote request will not start after
            // ForceReset.
            syncOnDone_ = false;
            deferredSyncWaitState_ = null;
            syncTaskFile_ = null;
            currentSyncId_ = 0;
            // Receive listeners are told only when data came from the remote and the run did not
            // fail.
            if (direction == SyncRemoteDirection.FromRemote && result != SyncResult.SyncError)
            {
                //only sync back if successful
                SyncListenerReceivedFiles();
            }
            synchronizeState_ = SynchronizeState.Idle;
            // Re-enabling lets CanSync accept new requests and pushes true to EnabledObs
            // subscribers.
            Enabled = true;
            if (DetailedDiagnosticsEnabled)
            {
                PublishDiagnostic(
                    diagnosticSyncId,
                    direction,
                    RemoteSyncDiagnosticEventKind.Completed,
                    diagnosticState,
                    totalElapsedMs,
                    syncRetryCount_,
                    result.ToString());
            }
        }

        /// <summary>
        /// Point-in-time view combining this handler's fields, the three status topics, channel
        /// counters from both providers and command counters. The sync id falls back to the parked
        /// id, and both elapsed times read 0 while their stopwatches are stopped.
        /// </summary>
        public RemoteSyncDiagnosticSnapshot GetSnapshot()
        {
            var channels = new List<RemoteSyncChannelSnapshot>();
            AppendChannels(channels, command_ as ICommunicationDiagnosticsProvider, "Command");
            AppendChannels(channels, statusDiagnostics_, "Status");

            // A command service without the diagnostics interface yields
            // RemoteSyncCommandSnapshot.Empty.
            var commandDiagnosticSnapshot = commandDiagnostics_?.GetCommandDiagnosticSnapshot();
            return new RemoteSyncDiagnosticSnapshot(
                DateTime.UtcNow,
                Enabled,
                CanSync(),
                currentSyncId_ != 0 ? currentSyncId_ : pendingSyncId_,
                syncRemoteDirection_,
                synchronizeState_.ToString(),
                syncRetryCount_,
                syncStateStopwatch_.IsRunning ? syncStateStopwatch_.ElapsedMilliseconds : 0,
                syncStopwatch_.IsRunning ? syncStopwatch_.ElapsedMilliseconds : 0,
                motion_.State.ToString(),
                interp_.State.ToString(),
                task_.ExecState.ToString(),
                syncOnDone_,
                channels.AsReadOnly(),
                commandDiagnosticSnapshot == null
                    ? RemoteSyncCommandSnapshot.Empty
                    : new RemoteSyncCommandSnapshot(
                        commandDiagnosticSnapshot.Queued,
                        commandDiagnosticSnapshot.Transmitted,
                        commandDiagnosticSnapshot.TransmitFailed,
                        commandDiagnosticSnapshot.Executed,
                        commandDiagnosticSnapshot.Completed,
                        commandDiagnosticSnapshot.Errors,
                        commandDiagnosticSnapshot.TimedOut,
                        commandDiagnosticSnapshot.Aborted,
                        commandDiagnosticSnapshot.UnmatchedReplies,
                        commandDiagnosticSnapshot.UnexpectedReplies,
                        commandDiagnosticSnapshot.Satisfied,
                        commandDiagnosticSnapshot.RetiredReplies,
                        commandDiagnosticSnapshot.LastEvent?.ToString()));
        }

        /// <summary>
        /// TimedOut, Aborted and Error are logged as warnings whether or not detailed diagnostics
        /// are on. Every event is forwarded as CommandLifecycle, tagged with the current or parked
        /// sync id, only while a diagnostics session is open.
        /// </summary>
        private void CommandDiagnostics_CommandDiagnosticEvent(object sender, CommandDiagnosticEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            if (args.Kind == CommandDiagnosticEventKind.TimedOut
                || args.Kind == CommandDiagnosticEventKind.Aborted
                || args.Kind == CommandDiagnosticEventKind.Error)
            {
                log_.Warning(
                    "Bellefen command diagnostic Kind={Kind} Ticket={Ticket} Command={Command} Reply={Reply} ElapsedMs={ElapsedMs} ExecutedElapsedMs={ExecutedElapsedMs} Active={Active}",
                    args.Kind,
                    args.TicketId,
                    args.CommandType,
                    args.ReplyType,
                    args.ElapsedMs,
                    args.ExecutedElapsedMs,
                    args.ActiveCommandCount);
            }

            if (DetailedDiagnosticsEnabled)
            {
                PublishDiagnostic(
                    currentSyncId_ != 0 ? currentSyncId_ : pendingSyncId_,
                    syncRemoteDirection_,
                    RemoteSyncDiagnosticEventKind.CommandLifecycle,
                    synchronizeState_.ToString(),
                    syncStateStopwatch_.IsRunning ? syncStateStopwatch_.ElapsedMilliseconds : 0,
                    syncRetryCount_,
                    args.ToString());
            }
        }

        /// <summary>
        /// Adds one snapshot per channel, with the name prefixed by its source, as in "Command:"
        /// plus the channel name. A null provider or a null channel list adds nothing. That covers
        /// the command service when its cast to the provider interface gives null.
        /// </summary>
        private static void AppendChannels(
            List<RemoteSyncChannelSnapshot> target,
            ICommunicationDiagnosticsProvider provider,
            string prefix)
        {
            if (provider?.CommunicationChannels == null)
            {
                return;
            }

            target.AddRange(provider.CommunicationChannels.Select(channel => new RemoteSyncChannelSnapshot(
                prefix + ":" + channel.Name,
                channel.State.ToString(),
                channel.ReceivedFrameCount,
                channel.TransmittedFrameCount,
                channel.TimeoutCount,
                channel.ConnectionAttemptCount)));
        }

        /// <summary>
        /// Rechecks the flag, although most callers check it first so they avoid building detail
        /// strings such as GetMachineStateDetail.
        /// </summary>
        private void PublishDiagnostic(
            int syncId,
            SyncRemoteDirection direction,
            RemoteSyncDiagnosticEventKind kind,
            string state,
            long stateElapsedMs,
            int retry,
            string detail)
        {
            if (!DetailedDiagnosticsEnabled)
            {
                return;
            }

            try
            {
                DiagnosticEvent?.Invoke(
                    this,
                    new RemoteSyncDiagnosticEventArgs(
                        DateTime.UtcNow,
                        syncId,
                        direction,
                        kind,
                        state,
                        stateElapsedMs,
                        retry,
                        detail));
            }
            catch (Exception exception)
            {
                // Handler exceptions are logged and swallowed, so a failing observer cannot break
                // the sync step that raised the event.
                log_.Warning(exception, "Remote sync diagnostic observer failed");
            }
        }

        private string GetMachineStateDetail()
        {
            // Detail text for requested, rejected, deferred and started events.
            return $"Motion={motion_.State} Interp={interp_.State} Task={task_.ExecState}";
        }

        /// <summary>
        /// callback_ is cleared only when the invoked delegate equals it. That is how a rejection
        /// callback leaves a running request's callback in place.
        /// </summary>
        private void InvokeCallback(Action<SyncResult> callback, SyncResult result)
        {
            callback?.Invoke(result);
            if (callback == callback_)
            {
                callback_ = null;
            }
        }

        /// <summary>
        /// Listeners are called in registration order on the thread that started the run.
        /// </summary>
        private void SyncListenerSendFiles()
        {
            if (listeners_ == null)
            {
                return;
            }

            foreach (var listener in listeners_)
            {
                listener.SyncToSend();
            }
        }

        private void SyncListenerReceivedFiles()
        {
            if (listeners_ == null)
            {
                return;
            }

            foreach (var listener in listeners_)
            {
                listener.SyncFromReceived();
            }
        }
        #endregion

        #region Implementation of IDisposable
        /// <summary>
        /// Releases the subscriptions only. A running sync is not stopped, and a pending delayed
        /// check sees disposed_ and does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    // free managed objects here
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
        #endregion
    }
}
