/*
 * Serializes MDI command lines into a queue whose head is the only entry in flight, sends each one
 * through the command service, and removes it once a transport reply or the observed interpreter
 * and task state shows it has finished. Availability is derived from seven status streams combined
 * in the constructor, and losing availability clears the queue. Task-state events, transport
 * callbacks and a 500 ms watchdog all funnel into TryAdvanceQueueLocked under queueLock_, which
 * also inserts a switch to MDI mode ahead of a command when needed. Ticket satisfaction, aborts
 * and the remote sync request are issued only after the lock is released.
 */
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Cnc.Machine.Jogging;
using Bellefen.Core;
using Bellefen.Service;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

namespace Solsarel.Cnc.Machine.Mdi
{
    public class MdiController : ReactiveObject, ICommandHandler<MachineMdiCommand>, IDisposable
    {
        /// <summary>
        /// Text of the internal queue entry that stands for a mode switch; user commands are
        /// upper-cased by NormalizeMdiString, so a typed "mode" becomes "MODE" and never matches
        /// this lower-case marker.
        /// </summary>
        private const string MDI_MODE_STR = "mode";
        private const int WATCHDOG_INTERVAL_MS = 500;
        private static readonly ILogger log_ = Log.ForContext<MdiController>();

        /// <summary>
        /// Per-entry queue state; the code treats a negative TicketId as not yet sent and fills it
        /// from the command service once the entry is sent.
        /// </summary>
        private class MdiCommand : Bellefen.BellefenCommand
        {
            public string Command { get; set; }
            public int TimeoutMs { get; set; }
            public bool ForceSync { get; set; }
            /// <summary>
            /// TransportExecuted and TransportCompleted record the executed and completed replies
            /// from the command service; completed can also be set from machine status in
            /// TryAdvanceQueueLocked.
            /// </summary>
            public bool TransportExecuted { get; set; }
            public bool TransportCompleted { get; set; }
            /// <summary>
            /// Set once the machine is seen non-idle after the entry was sent, so an idle state
            /// observed before motion starts is not mistaken for completion.
            /// </summary>
            public bool ObservedMachineBusy { get; set; }
            /// <summary>
            /// Limits a command to one inserted mode switch; on the next pass it is sent even if
            /// the task mode is still not MDI.
            /// </summary>
            public bool ModeSwitchAttempted { get; set; }
        }

        private readonly TaskStatusTopic task_;
        private readonly InterpStatusTopic interp_;
        private readonly ICommandService command_;
        private readonly IHomingStatusProvider homingStatus_;
        private readonly ICommandHandler<SyncRemoteCommand> syncHandler_;
        private readonly IDisposable cleanup_;
        private bool disposed_ = false;

        private bool enabled_;

        /// <summary>
        /// Guards mdiQueue_ and syncRequired_, which are touched from Execute, transport callbacks,
        /// state events and the watchdog timer running on its own scheduler.
        /// </summary>
        private readonly object queueLock_ = new object();
        private readonly List<MdiCommand> mdiQueue_ = new List<MdiCommand>();

        /// <summary>
        /// Collects ForceSync from entries removed since the queue was last empty;
        /// TryAdvanceQueueLocked turns it into a single sync request when the queue drains.
        /// </summary>
        private bool syncRequired_;

        public bool Enabled
        {
            get => enabled_;
            private set => this.RaiseAndSetIfChanged(ref enabled_, value);
        }

        public IObservable<bool> EnabledObs { get; }

        public MdiController(StatusService status, ICommandService command, IHomingStatusProvider homingStatus,
            ICommandHandler<SyncRemoteCommand> syncHandler,
            JogActivityStatus jogActivity = null)
        {
            task_ = status?.TaskStatusTopic ?? throw new ArgumentNullException(nameof(status));
            interp_ = status?.InterpStatusTopic ?? throw new ArgumentNullException(nameof(status));
            this.command_ = command ?? throw new ArgumentNullException(nameof(command));
            homingStatus_ = homingStatus ?? throw new ArgumentNullException(nameof(homingStatus));
            this.syncHandler_ = syncHandler ?? throw new ArgumentNullException(nameof(syncHandler));

            // Each Publish(initial) in this constructor yields a behaviour-style connectable
            // stream: nothing flows until Connect is called near the end, and late subscribers
            // receive the latest value.
            var connectedObs = this.WhenAnyValue(x => x.command_.Ready)
                .ObserveOn(Scheduler.Immediate)
            .StartWith(false)
            .Publish(command_.Ready);

            // Emits the current task-on state first and then only changes, so CombineLatest has a
            // value from the start.
            var taskState = Observable.FromEventPattern(h => task_.TaskStateChanged += h, h => task_.TaskStateChanged -= h)
            .Select(_ => task_.TaskState == TaskState.On)
            .ObserveOn(Scheduler.Immediate)
            .StartWith(task_.TaskState == TaskState.On)
            .DistinctUntilChanged()
            .Publish(task_.TaskState == TaskState.On);

            // Same pattern for whether the task is in MDI mode, which lets an already-MDI task
            // stay enabled while the interpreter is busy.
            var taskMode = Observable.FromEventPattern(h => task_.TaskModeChanged += h, h => task_.TaskModeChanged -= h)
            .Select(_ => task_.TaskMode == TaskMode.Mdi)
            .ObserveOn(Scheduler.Immediate)
            .StartWith(task_.TaskMode == TaskMode.Mdi)
            .DistinctUntilChanged()
            .Publish(task_.TaskMode == TaskMode.Mdi);

            var interpIdle = Observable.FromEventPattern(h => interp_.StateChanged += h, h => interp_.StateChanged -= h)
            .Select(_ => interp_.State == InterpState.Idle)
            .ObserveOn(Scheduler.Immediate)
            .StartWith(interp_.State == InterpState.Idle)
            .DistinctUntilChanged()
            .Publish(interp_.State == InterpState.Idle);

            // Any interpreter, execution-state or task-mode change re-evaluates the queue head,
            // which is how commands leave the queue when no terminal transport reply arrives.
            var executionStateChanged = Observable.Merge(
                    Observable.FromEventPattern(
                        h => interp_.StateChanged += h,
                        h => interp_.StateChanged -= h),
                    Observable.FromEventPattern(
                        h => task_.ExecStateChanged += h,
                        h => task_.ExecStateChanged -= h),
                    Observable.FromEventPattern(
                        h => task_.TaskModeChanged += h,
                        h => task_.TaskModeChanged -= h))
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(_ => HandleMachineExecutionStateChanged());

            // Safety net polling every 500 ms; the queue count is read under the lock, which is
            // released before HandleMachineExecutionStateChanged takes it again.
            var mdiCompletionWatchdog = Observable.Interval(TimeSpan.FromMilliseconds(WATCHDOG_INTERVAL_MS))
                .Subscribe(_ =>
                {
                    bool hasQueuedCommands;

                    lock (queueLock_)
                    {
                        hasQueuedCommands = mdiQueue_.Count > 0;
                    }

                    if (hasQueuedCommands)
                        HandleMachineExecutionStateChanged();
                });

            // Without a jog activity source, jogging is treated as never active.
            var jogActive = jogActivity?.AnyJogActiveObs ?? Observable.Return(false);

            var controllerEnabled = connectedObs.CombineLatest(taskState, taskMode, interpIdle,
                homingStatus_.AllAxesHomedObs, syncHandler_.EnabledObs, jogActive,
                (cmd, tskState, tskMode, interpState, homed, sync, jogging) =>
                {
                    // Example: command service ready, task on, all axes homed, sync enabled and no
                    // jog, with the interpreter busy in MDI mode gives true; the same busy
                    // interpreter outside MDI mode gives false.
                    var enabled = (cmd && tskState && homed && (interpState || tskMode) && sync && !jogging);
                    log_.Debug(
                        "MDI availability evaluated Enabled={Enabled} CommandReady={CommandReady} TaskOn={TaskOn} TaskMdi={TaskMdi} InterpIdle={InterpIdle} AllAxesHomed={AllAxesHomed} SyncEnabled={SyncEnabled} Jogging={Jogging}",
                        enabled, cmd, tskState, tskMode, interpState, homed, sync, jogging);
                    return enabled;
                })
                .ObserveOn(Scheduler.Immediate)
                .StartWith(Enabled)
                .DistinctUntilChanged()
                .Do(x =>
                {
                    // Runs for the seed value and then only when availability actually flips,
                    // because the stream starts with the current Enabled and drops repeats.
                    Enabled = x;
                    if (!x)
                    {
                        log_.Debug("MDI availability disabled; aborting queued commands");
                        // Disabling clears every queued entry and the pending sync flag; tickets
                        // already sent are not aborted or satisfied here.
                        this.AbortQueue();
                    }
                })
                .Publish(Enabled);

            EnabledObs = controllerEnabled;

            var disp = new CompositeDisposable();
            // Connecting starts the event subscriptions; every connection and subscription goes
            // into one CompositeDisposable released by Dispose.
            disp.Add(connectedObs.Connect());
            disp.Add(taskState.Connect());
            disp.Add(taskMode.Connect());
            disp.Add(interpIdle.Connect());
            disp.Add(controllerEnabled.Connect());
            disp.Add(executionStateChanged);
            disp.Add(mdiCompletionWatchdog);
            cleanup_ = disp;
        }

        public void ForceReset()
        {
            log_.Debug("MDI force reset requested; aborting queued commands");
            AbortQueue();
        }

        public void Execute(MachineMdiCommand command)
        {
            // Commands arriving while unavailable are dropped, not held for later.
            if (!Enabled || command is null)
            {
                log_.Debug("MDI command ignored Enabled={Enabled} HasCommand={HasCommand}",
                    Enabled, command is not null);
                return;
            }

            // Upper case, trim and collapse whitespace
            var cmd = NormalizeMdiString(command.MdiCommandLine);

            // Tickets completed from machine status during this advance; they are satisfied after
            // the lock is released.
            var abortTickets = new List<int>();
            bool requestSync = false;

            // Input that normalizes to empty, such as only whitespace, queues nothing and does not
            // advance the queue.
            if (!string.IsNullOrEmpty(cmd))
            {
                lock (queueLock_)
                {
                    // Disallow duplicates
                    if (!mdiQueue_.Any(x => x.Command == cmd))
                    {
                        // The duplicate match is on normalized text, so "g0  x1" is dropped while
                        // "G0 X1" is still queued.
                        var mdicmd = new MdiCommand()
                        {
                            Command = cmd,
                            TimeoutMs = command.TimeoutMs,
                            ForceSync = command.ForceSync
                        };

                        mdiQueue_.Add(mdicmd);
                        log_.Information("MDI command queued Command={Command} ForceSync={ForceSync} QueueDepth={QueueDepth}",
                            mdicmd.Command, mdicmd.ForceSync, mdiQueue_.Count);
                    }
                    // Runs even for a dropped duplicate, so a repeated submission still re-checks
                    // a waiting head.
                    requestSync = TryAdvanceQueueLocked(abortTickets);
                }
            }

            this.SatisfyCommands(abortTickets);
            this.RequestSyncIfRequired(requestSync);
        }

        private void AbortQueue()
        {
            lock (queueLock_)
            {
                if (mdiQueue_.Count > 0)
                    log_.Warning("MDI queue aborted QueueDepth={QueueDepth}", mdiQueue_.Count);

                mdiQueue_.Clear();
                syncRequired_ = false;
            }
        }

        private void SendMdiCommandInternal(MdiCommand mdicmd)
        {
            // The returned ticket replaces the negative placeholder and is what
            // Command_StatusCallback matches replies against.
            mdicmd.TicketId = command_.SendEmcTaskPlanExecute(mdicmd.Command, Command_StatusCallback,
                        mdicmd.TimeoutMs);

            log_.Information("MDI command sent Command={Command} Ticket={TicketId} TimeoutMs={TimeoutMs}",
                mdicmd.Command, mdicmd.TicketId, mdicmd.TimeoutMs);
        }

        private void InsertModeSwitchLocked()
        {
            // At most one mode-switch entry is in the queue at a time.
            if (mdiQueue_.Any(x => x.Command == MDI_MODE_STR))
                return;

            var modeCmd = new MdiCommand()
            {
                Command = MDI_MODE_STR,
                TimeoutMs = 2000,
                ForceSync = false
            };

            // Inserted at the head ahead of the waiting command and sent at once; its ForceSync of
            // false means a mode switch alone never triggers a sync.
            mdiQueue_.Insert(0, modeCmd);
            modeCmd.TicketId = command_.SendEmcTaskSetMode(TaskMode.Mdi, Command_StatusCallback, modeCmd.TimeoutMs);
            log_.Debug("MDI queued mode switch Ticket={TicketId}", modeCmd.TicketId);
        }

        private void Command_StatusCallback(CommandStatusEventArgs e)
        {
            log_.Debug("MDI command callback Ticket={TicketId} Status={Status}",
                e?.TicketId, e?.CommandStatus);

            bool requestSync = false;
            var satisfyTickets = new List<int>();
            var abortTickets = new List<int>();

            lock (queueLock_)
            {
                if (mdiQueue_.Count == 0)
                    return;

                // check for return value
                var firstcmd = mdiQueue_[0];
                // By operator precedence this reads as (not aborted and ticket differs from the
                // head) or error or timeout; for example an executed reply for ticket 6 while the
                // head holds ticket 7 clears the whole queue.
                if (e.CommandStatus != CommandStatusType.CommandAborted && e.TicketId != firstcmd.TicketId ||
                    e.CommandStatus == CommandStatusType.CommandError || e.CommandStatus == CommandStatusType.CommandTimedOut)
                {
                    log_.Warning("MDI command failed or mismatched ExpectedTicket={ExpectedTicket} ActualTicket={ActualTicket} Status={Status} QueueDepth={QueueDepth}",
                        firstcmd.TicketId, e.TicketId, e.CommandStatus, mdiQueue_.Count);
                    // Only entries that were sent, with positive tickets, are aborted in the
                    // command service; unsent entries are just dropped.
                    abortTickets.AddRange(
                        mdiQueue_.Where(cmd => cmd.TicketId > 0)
                            .Select(cmd => cmd.TicketId));
                    mdiQueue_.Clear();
                    syncRequired_ = false;
                }
                else if (e.CommandStatus == CommandStatusType.CommandAborted)
                {
                    log_.Warning("MDI command aborted Ticket={TicketId} QueueDepth={QueueDepth}",
                        e.TicketId, mdiQueue_.Count);
                    // An aborted reply for any ticket clears the queue without aborting the other
                    // tickets.
                    mdiQueue_.Clear();
                    syncRequired_ = false;
                }
                else if (e.CommandStatus == CommandStatusType.CommandExecuted)
                {
                    // Don't remove it from the queue
                    firstcmd.TransportExecuted = true;
                    // The entry stays at the head until completion is confirmed by a completed
                    // reply or by machine status.
                    UpdateObservedMachineBusy(firstcmd);
                    requestSync = TryAdvanceQueueLocked(satisfyTickets);
                }
                else if (e.CommandStatus == CommandStatusType.CommandCompleted)
                {
                    firstcmd.TransportExecuted = true;
                    firstcmd.TransportCompleted = true;
                    UpdateObservedMachineBusy(firstcmd);
                    requestSync = TryAdvanceQueueLocked(satisfyTickets);
                }
            }

            // Command service calls and the sync request run outside queueLock_.
            this.AbortCommands(abortTickets);
            this.SatisfyCommands(satisfyTickets);
            this.RequestSyncIfRequired(requestSync);
        }

        private void HandleMachineExecutionStateChanged()
        {
            bool requestSync;
            var satisfyTickets = new List<int>();

            lock (queueLock_)
            {
                // Records busy before advancing, so a later idle state can count as completion.
                if (mdiQueue_.Count > 0)
                    UpdateObservedMachineBusy(mdiQueue_[0]);

                requestSync = TryAdvanceQueueLocked(satisfyTickets);
            }

            this.SatisfyCommands(satisfyTickets);
            this.RequestSyncIfRequired(requestSync);
        }

        private bool TryAdvanceQueueLocked(ICollection<int> satisfiedTickets)
        {
            // The loop removes finished heads one by one and returns early whenever the head must
            // wait, so it only falls through when the queue is empty.
            while (mdiQueue_.Count > 0)
            {
                var nextcmd = mdiQueue_[0];

                if (!nextcmd.TransportCompleted)
                {
                    // If a command was accepted but no terminal reply arrived, fall back to the
                    // observed machine status so the MDI queue does not get stuck.
                    if (nextcmd.TransportExecuted && CommandExecutionFinished(nextcmd))
                    {
                        nextcmd.TransportCompleted = true;
                        if (nextcmd.TicketId > 0 && satisfiedTickets != null)
                            satisfiedTickets.Add(nextcmd.TicketId);

                        log_.Warning("MDI command completed from machine status without a terminal transport reply Command={Command} Ticket={TicketId}",
                            nextcmd.Command, nextcmd.TicketId);
                    }

                    if (!nextcmd.TransportCompleted)
                    {
                        // Send the command if it has not been sent yet
                        if (nextcmd.TicketId < 0 &&
                            nextcmd.Command != MDI_MODE_STR && // Can't check the mode!
                            syncHandler_.Enabled)
                        {
                            // Outside MDI mode the first attempt inserts a mode-switch entry ahead
                            // of this command, which then waits at index 1; the second attempt
                            // sends regardless of mode.
                            if (task_.TaskMode != TaskMode.Mdi && !nextcmd.ModeSwitchAttempted)
                            {
                                nextcmd.ModeSwitchAttempted = true;
                                InsertModeSwitchLocked();
                            }
                            else
                            {
                                SendMdiCommandInternal(nextcmd);
                            }
                        }

                        // Also reached when the entry was already sent, when sync is disabled, or
                        // when the head is the mode-switch entry, which is never sent from here.
                        return false;
                    }
                }

                // Wait for the machine to become idle, except for the mode switching command
                if (nextcmd.Command != MDI_MODE_STR &&
                    !MachineExecutionIsIdle())
                {
                    return false;
                }

                mdiQueue_.RemoveAt(0);
                // Example: A with ForceSync true and then B with false both finish; the flag stays
                // true after B, and one sync is requested once the queue is empty.
                syncRequired_ |= nextcmd.ForceSync;
                log_.Information("MDI command completed Command={Command} Ticket={TicketId} ForceSync={ForceSync} QueueDepth={QueueDepth}",
                    nextcmd.Command, nextcmd.TicketId, nextcmd.ForceSync, mdiQueue_.Count);
            }

            if (!syncRequired_)
                return false;

            // Cleared here so the caller gets true exactly once per drained batch.
            syncRequired_ = false;
            return true;
        }

        private bool CommandExecutionFinished(MdiCommand command)
        {
            // The mode entry counts as finished once the task reports MDI mode; this is only
            // checked after an executed reply.
            if (command.Command == MDI_MODE_STR)
                return task_.TaskMode == TaskMode.Mdi;

            // Requires the busy state seen earlier, so an idle reading taken before the command
            // starts does not end it.
            return command.ObservedMachineBusy && MachineExecutionIsIdle();
        }

        private void UpdateObservedMachineBusy(MdiCommand command)
        {
            // Only sent entries (non-negative ticket) other than the mode switch can be marked
            // busy.
            if (command.TicketId >= 0 &&
                command.Command != MDI_MODE_STR &&
                !MachineExecutionIsIdle())
                command.ObservedMachineBusy = true;
        }

        private bool MachineExecutionIsIdle()
        {
            // Idle needs both an idle interpreter and a task execution state of Done.
            return interp_.State == InterpState.Idle &&
                task_.ExecState == TaskExecState.Done;
        }

        private void SatisfyCommands(IEnumerable<int> tickets)
        {
            foreach (var ticket in tickets)
                command_.SatisfyCommand(ticket);
        }

        private void AbortCommands(IEnumerable<int> tickets)
        {
            foreach (var ticket in tickets)
                command_.AbortCommand(ticket);
        }

        void RequestSyncIfRequired(bool requestSync)
        {
            if (requestSync)
            {
                log_.Information("MDI queue complete; requesting remote sync");
                // Requests a FromRemote sync through the same handler whose Enabled state gates
                // sending.
                syncHandler_.Execute(new SyncRemoteCommand(SyncRemoteDirection.FromRemote, null));
            }
        }

        static string NormalizeMdiString(string value)
        {
            // Example: "  g0\t\tx1  " becomes "G0\tX1"; leading whitespace is skipped, each run
            // keeps its first whitespace character, and a kept trailing one is removed at the end.
            var valUpper = value.ToUpperInvariant();

            char[] valn = new char[value.Length];
            var valnIdx = 0;
            var valnStartSeq = true;
            var valnSpace = false;
            foreach (var chr in valUpper)
            {
                if (Char.IsWhiteSpace(chr))
                {
                    if (valnStartSeq || valnSpace)
                        continue;

                    valnSpace = true;
                }
                else
                {
                    valnSpace = false;
                    valnStartSeq = false;
                }
                valn[valnIdx++] = chr;
            }

            // At most one trailing whitespace character can sit in the buffer, because runs are
            // collapsed to one.
            if (valnIdx > 0 && valnSpace)
                valnIdx--;

            if (valnIdx > 0)
                return new string(valn, 0, valnIdx);

            return string.Empty;
        }


        #region Cleanup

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
                    // Tears down the event subscriptions, published connections and watchdog; the
                    // queue itself is not cleared, and the disposed flag makes repeated calls
                    // no-ops.
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }

        #endregion
    }
}
