/*
 * Keeps a cache of tool offsets keyed by tool number, which is fed from two directions. Tool-table
 * events from the IO status topic overwrite entries from the control. Executed
 * MachineToolOffsetCommand objects edit entries locally, with their new values converted into
 * machine units. SyncToolTable pushes the whole cache to the control: it sends the table, asks the
 * control to load it once the send is acknowledged, and finishes on the load callback. Only one
 * sync runs at a time; requests made during a sync collapse into one rerun, and a timed-out or
 * failed send is retried after a delay. Enabled combines both services' readiness with the
 * optional edit-allowed stream, and Initialized is set by outside code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Solsarel.Cnc.Machine.Bellefen;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using DynamicData;
using DynamicData.Kernel;
using System.Reactive.Concurrency;
using Bellefen.Service;
using Serilog;
using Bellefen.Core;
using System.Threading;
using AxisPresenceFlags = Solsarel.Cnc.Machine.Pose.AxisPresenceFlags;
using Position = Solsarel.Core.Numeric.Position;

namespace Solsarel.Cnc.Machine.Offsets.Tooling
{
    /// <summary>
    /// Prevents concurrent tool-table edits from corrupting the message protobuffers
    /// </summary>
    /// <remarks>
    /// For plural edits, edit the cache table without synchronizing, and
    /// call SyncToolTable() to update the machine with the changes
    /// </remarks>
    public class ToolOffsetController : ReactiveObject, IToolOffsetController, Solsarel.Core.Command.ICommandHandler<MachineToolOffsetCommand>, IIndexedOffsetProvider<ToolOffset>, IDisposable
    {
        /// <summary>
        /// Guards the in-flight, pending, retry-count and disposed fields. These are touched by
        /// callers, by command callbacks and by retry timers on Scheduler.Default.
        /// </summary>
        private readonly object toolTableSyncLock_ = new object();
        /// <summary>
        /// Holds at most one pending retry timer. Assigning a new Disposable disposes the one
        /// before it.
        /// </summary>
        private readonly SerialDisposable toolTableSyncRetry_ = new SerialDisposable();
        /// <summary>
        /// Execute ignores tool indices above this value.
        /// </summary>
        private const int MAX_TOOL_OFFSETS = 55;
        private const int TOOL_TABLE_SYNC_TIMEOUT_MS = 250;
        /// <summary>
        /// Counts retries after the first attempt, so one sync can send the table up to four times.
        /// </summary>
        private const int TOOL_TABLE_SYNC_MAX_RETRIES = 3;
        private const int TOOL_TABLE_SYNC_RETRY_DELAY_MS = 500;
        private static readonly ILogger log_ = Log.ForContext<ToolOffsetController>();
        private static readonly double SCALED_VARIANCE = Math.Pow(10, 6);

        /// <summary>
        /// Number of tool offsets
        /// </summary>
        public static int MaximumToolCount => MAX_TOOL_OFFSETS;

        private readonly IPositionProvider positionProvider_;
        private readonly ICommandService commandService_;
        private readonly IoStatusTopic ioStatus_;
        /// <summary>
        /// Keyed by ToolOffset.Index, so AddOrUpdate replaces any earlier entry for the same tool
        /// number.
        /// </summary>
        private readonly SourceCache<ToolOffset, int> toCache_ = new SourceCache<ToolOffset, int>(x => x.Index);
        private readonly IDisposable cleanup_;

        private bool disposed_ = false;
        private bool toolTableSyncInFlight_ = false;
        /// <summary>
        /// Set when SyncToolTable is called while a sync is running. It is consumed by
        /// FinishToolTableSync.
        /// </summary>
        private bool toolTableSyncPending_ = false;
        private int toolTableSyncRetryCount_ = 0;

        private bool enabled_ = false;
        private bool initialized_ = false;
        /// <summary>
        /// Mirrors the last value of the editAllowed stream. It starts true so that Execute works
        /// when no stream is given.
        /// </summary>
        private bool editsAllowed_ = true;

        /// <summary>
        /// Construct a new ToolOffsetController
        /// </summary>
        /// <param name="commandService">The linuxCNC command service</param>
        /// <param name="ioStatus">The linuxCNC IO status topic</param>
        /// <param name="positionProvider">The CNC position provider</param>
        /// <param name="initializedOffsets">Offsets to initialize the controller with</param>
        /// <param name="editAllowed">An observable that governs whether editing is currently allowed</param>
        public ToolOffsetController(ICommandService commandService,
            IoStatusTopic ioStatus,
            IPositionProvider positionProvider,
            IEnumerable<ToolOffset> initializedOffsets = null,
            IObservable<bool> editAllowed = null)
        {
            commandService_ = commandService ?? throw new ArgumentNullException(nameof(commandService));
            ioStatus_ = ioStatus ?? throw new ArgumentNullException(nameof(ioStatus));
            positionProvider_ = positionProvider ?? throw new ArgumentNullException(nameof(positionProvider));

            if (initializedOffsets != null)
            {
                // Seeds the cache in a single Edit batch, so subscribers get one change set. Later
                // duplicates of an index overwrite earlier ones.
                toCache_.Edit(innerlist =>
                {
                    foreach (ToolOffset offset in initializedOffsets)
                    {
                        innerlist.AddOrUpdate(offset);
                    }
                });
            }

            // Each ToolTableChanged event replays the whole control table into the cache in one
            // batch. Entries that are absent from the control's table are not removed here.
            IDisposable toolDataCleanup = Observable.FromEventPattern
                (
                    h => ioStatus.ToolTableChanged += h,
                    h => ioStatus.ToolTableChanged -= h
                )
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(_ =>
                {
                    log_.Debug("Tool table status update received Count={Count}", ioStatus_.ToolTable.Count);
                    toCache_.Edit(innercache =>
                    {
                        foreach (ToolData tdata in ioStatus_.ToolTable.Items)
                        {
                            AddOrUpdateCacheFromToolData(innercache, tdata);
                        }
                    });
                });

            // Maps each active-tool change to its cached entry, or null if that tool is not
            // cached. Publish seeds the stream with the current active offset, so late subscribers
            // get the latest value at once.
            IConnectableObservable<ToolOffset> activeOffsetPopulator = this.positionProvider_.ActiveToolOffsetObs
                .Select(x => this.GetIndexedOffset(x.Index))
                .ObserveOn(Scheduler.Immediate)
                .Publish(this.GetActiveOffset());

            this.ActiveOffsetObs = activeOffsetPopulator;

            // EnabledObs will publish once, so it cannot be accessed without also accessing activeOffsetPopulator.
            // So we can get by with simply holding the PositionProvider's ActiveOffset observable, restricted
            // to the last value published (which will be the current value), so that internal consumers and EnabledObs
            // can both access this state
            IConnectableObservable<bool> enabler = this.WhenAnyValue(x => x.ioStatus_.Ready, x => x.commandService_.Ready, (io, cmd) => io && cmd)
                .CombineLatest((editAllowed ?? Observable.Return(true)).Do(allowed => this.editsAllowed_ = allowed), (ready, allowed) => ready && allowed)
                .ObserveOn(Scheduler.Immediate)
                .DistinctUntilChanged()
                .StartWith(false)
                .Do(x => enabled_ = x)
                .Publish(enabled_);

            // The pipeline starts with false, so subscribers see editing as disabled until both
            // services report ready. Its Do writes enabled_ directly, which is what Execute checks
            // before syncing.
            this.EnabledObs = enabler;

            // Both published streams are connected only here. Disposing cleanup_ detaches the
            // event handler and both pipelines, and cancels any pending retry timer.
            CompositeDisposable modifyCleanup = new CompositeDisposable();
            modifyCleanup.Add(toolDataCleanup);
            modifyCleanup.Add(activeOffsetPopulator.Connect());
            modifyCleanup.Add(enabler.Connect());
            modifyCleanup.Add(toolTableSyncRetry_);

            this.cleanup_ = modifyCleanup;
        }

        /// <summary>
        /// Whether editing is allowed or not
        /// </summary>
        public bool Enabled
        {
            get { return this.enabled_; }
            private set { this.RaiseAndSetIfChanged(ref this.enabled_, value); }
        }

        /// <summary>
        /// Whether editing is allowed or not as a publish-upon-subscribe observable
        /// </summary>
        public IObservable<bool> EnabledObs { get; }

        /// <inheritdoc/>
        public IObservableCache<ToolOffset, int> Offsets => this.toCache_.AsObservableCache();

        /// <summary>
        /// The active tool offset
        /// </summary>
        public IObservable<ToolOffset> ActiveOffsetObs { get; }

        /// <summary>
        /// The currently active axes
        /// </summary>
        public IObservable<AxisPresenceFlags> ActiveAxesObs => this.positionProvider_.ActiveAxesObs;

        /// <summary>
        /// The currently active axes
        /// </summary>
        public AxisPresenceFlags ActiveAxes => this.positionProvider_.ActiveAxes;

        /// <summary>
        /// Indicates that the cache has been populated after the home event
        /// </summary>
        public bool Initialized
        {
            get { return this.initialized_; }
            // Nothing in this class sets this value. Execute syncs to the control only once it is
            // true.
            set { this.RaiseAndSetIfChanged(ref this.initialized_, value); }
        }

        /// <inheritdoc/>
        public void Execute(MachineToolOffsetCommand command)
        {
            // Commands are dropped silently, without an exception, while edits are disallowed or
            // the index falls outside 0..MAX_TOOL_OFFSETS.
            if (!editsAllowed_)
            {
                return;
            }

            if ((command == null) || (command.ToolIndex < 0) || (command.ToolIndex > MAX_TOOL_OFFSETS))
            {
                return;
            }

            bool changed = false;
            // previous stays null when the tool is not in the cache yet, and each field below then
            // falls back to a default.
            Optional<ToolOffset> lookup = this.toCache_.Lookup(command.ToolIndex);
            ToolOffset previous = null;
            if (lookup.HasValue)
            {
                previous = lookup.Value;
            }

            // Position/reference: if given both of them choose Position.
            UnitizedPosition newPos = null;
            if (command.NewOffset != null)
            {
                if (previous != null)
                {
                    // Expresses the cached offset in the command's units, so the same offset given
                    // in other units does not count as a change.
                    UnitizedPosition normalized = previous.GetInNewUnits(
                        command.NewOffset.LinearUnits, 
                        command.NewOffset.AngularUnits).Offset;

                    // Only calculate a new position if the given one doesn't satisfy the new and existing units
                    if (normalized.ValueEquals(command.NewOffset, false) == false)
                    {
                        changed = true;

                        // Rescales the command's offset into the machine's linear and angular
                        // units before it is stored.
                        UnitizedPosition offsetInMachineUnits = new UnitizedPosition(
                                                                        this.positionProvider_.MachineLinearUnit,
                                                                        this.positionProvider_.MachineAngularUnit,
                                                                        command.NewOffset.Position.GetScaled(
                                                                            this.positionProvider_.MachineLinearUnit.GetConversionFrom(command.NewOffset.LinearUnits),
                                                                            this.positionProvider_.MachineAngularUnit.GetConversionFrom(command.NewOffset.AngularUnits)));
                        // Only the axes flagged in AxesToSet take the new values; the rest keep
                        // their cached values. With AxesToSet None, every axis stays as before,
                        // yet the entry is still marked changed.
                        newPos = GetAxisMaskedOffset(GetPositionOrDefault(previous?.Offset), offsetInMachineUnits, command.AxesToSet);
                    }
                    else
                    {
                        newPos = previous.Offset;
                    }
                }
            }
            else if (command.ReferencePosition != null)
            {
                changed = true;

                // In reference mode the offset is the current machine position minus the
                // reference, in machine units. For example, machine Z −50 with reference Z −120
                // gives an offset Z of 70.
                UnitizedPosition offsetCalc = new UnitizedPosition(
                                                                    this.positionProvider_.MachineLinearUnit,
                                                                    this.positionProvider_.MachineAngularUnit,
                                                                    this.positionProvider_.AbsolutePosition.MachinePosition -
                                                                        command.ReferencePosition.Position.GetScaled(
                                                                            this.positionProvider_.MachineLinearUnit.GetConversionFrom(command.ReferencePosition.LinearUnits),
                                                                            this.positionProvider_.MachineAngularUnit.GetConversionFrom(command.ReferencePosition.AngularUnits)));
                newPos = GetAxisMaskedOffset(GetPositionOrDefault(previous?.Offset), offsetCalc, command.AxesToSet);
            }
            else if (previous != null)
            {
                newPos = previous.Offset;
            }
            else
            {
                // For an unknown tool given no position at all, the entry starts at a zero
                // position. A command carrying only a diameter or a description can therefore
                // create a tool.
                changed = true;
                newPos = GetPositionOrDefault(null);
            }

            // The cached diameter value is taken as it stands, or 0 for a new tool. The command's
            // diameter is converted to machine linear units before the tolerance comparison.
            double newDiameter = previous?.Diameter.Value ?? 0;
            if (command.Diameter != null)
            {
                double newDiameterMachLinear = command.Diameter.Value * command.Diameter.Units.GetConversionTo(this.positionProvider_.MachineLinearUnit);
                if (newDiameterMachLinear.IsEqual(newDiameter, SCALED_VARIANCE) == false)
                {
                    changed = true;
                    newDiameter = newDiameterMachLinear;
                }
            }

            // A null or empty description in the command never clears existing text. New tools get
            // an empty string.
            string newDescr = previous != null ? previous.Description : string.Empty;
            if ((string.IsNullOrEmpty(command.Description) == false) &&
                (newDescr != command.Description))
            {
                changed = true;
                newDescr = command.Description;
            }

            // Determine the pocket number
            int newPocket = previous?.Pocket ?? 1;
            // New tools default to pocket 1. A given pocket replaces the current one only when it
            // differs.
            if (command.Pocket.HasValue && command.Pocket != newPocket)
            {
                changed = true;
                newPocket = command.Pocket.Value;
            }
            
            // When every field matches the cache, nothing is written and no sync is started.
            if (changed)
            {
                this.toCache_.AddOrUpdate(new ToolOffset(command.ToolIndex, 
                                                        newPos,
                                                        newPocket,
                                                        new UnitizedValue<double>(this.positionProvider_.MachineLinearUnit, newDiameter),
                                                        newDescr));

                // Apply the offset if we have enough data available at the moment
                if (this.enabled_ && this.initialized_ && command.SynchronizeToControl)
                {
                    // Without all three conditions, the change stays only in the cache until
                    // SyncToolTable is called.
                    this.SyncToolTable();
                }
            }
        }

        /// <summary>
        /// Gets the specified position if available, or a zero-based position in machine
        /// units if not available
        /// </summary>
        /// <param name="pos">The position to return or null</param>
        /// <returns>The specified position or a ZERO position</returns>
        private UnitizedPosition GetPositionOrDefault(UnitizedPosition pos)
        {
            if (pos == null)
            {
                return new UnitizedPosition(this.positionProvider_.MachineLinearUnit,
                                            this.positionProvider_.MachineAngularUnit,
                                            new Position());
            }
            else
            {
                return pos;
            }
        }

        /// <summary>
        /// Gets a new position that contains a matching existing/axis position
        /// </summary>
        /// <param name="existingPos">The position to take existing axes from</param>
        /// <param name="newPos">The position</param>
        /// <param name="axes">The axes flags to indicate the new position axes to take</param>
        /// <returns>The position combined from the new and existing axes</returns>
        private static UnitizedPosition GetAxisMaskedOffset(UnitizedPosition existingPos,
            UnitizedPosition newPos,
            AxisPresenceFlags axes)
        {
            // For example, with axes X|Z, an existing position (1,2,3,…) and a new one (7,8,9,…),
            // the result is (7,2,9,…). The result carries newPos's units.
            return new UnitizedPosition(newPos.LinearUnits,
                                        newPos.AngularUnits,
                                        new Position(IsValidAxis(axes, AxisPresenceFlags.X) ? newPos.Position.X : existingPos.Position.X,
                                            IsValidAxis(axes, AxisPresenceFlags.Y) ? newPos.Position.Y : existingPos.Position.Y,
                                            IsValidAxis(axes, AxisPresenceFlags.Z) ? newPos.Position.Z : existingPos.Position.Z,
                                            IsValidAxis(axes, AxisPresenceFlags.A) ? newPos.Position.A : existingPos.Position.A,
                                            IsValidAxis(axes, AxisPresenceFlags.B) ? newPos.Position.B : existingPos.Position.B,
                                            IsValidAxis(axes, AxisPresenceFlags.C) ? newPos.Position.C : existingPos.Position.C));
        }

        /// <summary>
        /// Determines if an axis is set
        /// </summary>
        /// <param name="axesToSet">The flagbits for which axes to take</param>
        /// <param name="axisToCheck">The axis to check for existence in flagbits</param>
        /// <returns>True if the flag is set for the single axis</returns>
        private static bool IsValidAxis(AxisPresenceFlags axesToSet, AxisPresenceFlags axisToCheck) => (axesToSet & axisToCheck) != 0;

        /// <summary>
        /// Issues a command to the machine to synchronize the given cache to the
        /// internal cache of linuxCNC.
        /// </summary>
        public void SyncToolTable()
        {
            // The lock covers only the state checks. The send happens outside it, so callbacks
            // that take the lock are not held up by the command call.
            lock (toolTableSyncLock_)
            {
                if (disposed_)
                {
                    return;
                }

                // Any number of calls made during a sync collapse into a single rerun. That rerun
                // sends whatever the cache holds when the current sync finishes.
                if (toolTableSyncInFlight_)
                {
                    toolTableSyncPending_ = true;
                    log_.Debug("Tool table sync already in flight; marking pending");
                    return;
                }

                toolTableSyncInFlight_ = true;
                toolTableSyncPending_ = false;
                toolTableSyncRetryCount_ = 0;
                // Starts the sync with a fresh retry count and no leftover retry timer.
                toolTableSyncRetry_.Disposable = Disposable.Empty;
            }

            SendToolTableUpdate();
        }

        private void SendToolTableUpdate()
        {
            lock (toolTableSyncLock_)
            {
                // A retry timer that fires after the sync has finished, or after disposal, does
                // nothing.
                if (disposed_ || !toolTableSyncInFlight_)
                {
                    return;
                }
            }

            // Snapshots the whole cache. Index is each entry's position in this list, counting
            // from 0, and Id is the tool number.
            List<ToolData> toolDatas = new List<ToolData>();

            int count = 0;
            foreach (ToolOffset offset in this.toCache_.Items)
            {
                toolDatas.Add(new ToolData()
                {
                    Index = count++,
                    Id = offset.Index,
                    Comment = offset.Description,
                    Diameter = offset.Diameter.Value,
                    Pocket = offset.Pocket,
                    Offset = offset.Offset.Position.ConvertToBellefenPosition()
                });
            }

            log_.Information("Tool table sync requested ToolCount={ToolCount} Retry={Retry}", toolDatas.Count, toolTableSyncRetryCount_);

            try
            {
                // The callback may run more than once for one send, with different statuses. Each
                // status is handled in ToolTableSync_Callback.
                commandService_.SendUpdateToolTable(toolDatas, ToolTableSync_Callback, TOOL_TABLE_SYNC_TIMEOUT_MS);
            }
            catch (Exception ex)
            {
                log_.Warning(ex, "Tool table sync command failed to send");

                // An exception while sending counts as a failed attempt. Once retries run out, the
                // sync is finished so later requests are not stuck behind it.
                if (!ScheduleToolTableSyncRetry(CommandStatusType.Error))
                {
                    FinishToolTableSync();
                }
            }
        }

        private void ToolTableSync_Callback(CommandStatusEventArgs obj)
        {
            log_.Information("Tool table update callback Status={Status} Ticket={TicketId}", obj.CommandStatus, obj.TicketId);

            // A timeout or error schedules a resend of the whole current cache. When no retry is
            // left, the sync is finished so the next request can start.
            if (obj.CommandStatus == CommandStatusType.Timeout ||
                obj.CommandStatus == CommandStatusType.Error)
            {
                if (ScheduleToolTableSyncRetry(obj.CommandStatus))
                {
                    return;
                }

                FinishToolTableSync();
                return;
            }

            if (obj.CommandStatus == CommandStatusType.RecievedAck)
            {
                // Acknowledgement of the update is followed by a load request. The sync then ends
                // in ToolTableLoad_Callback.
                commandService_.SendLoadToolTable(ToolTableLoad_Callback, TOOL_TABLE_SYNC_TIMEOUT_MS);
                return;
            }

            // Other statuses change nothing, and the sync keeps waiting for a further callback.
            if (obj.CommandStatus == CommandStatusType.CompleteSuccess)
            {
                FinishToolTableSync();
            }
        }

        /// <summary>
        /// Returns false once TOOL_TABLE_SYNC_MAX_RETRIES is reached. For example, failures at
        /// counts 0, 1 and 2 schedule retries 1, 2 and 3, and the fourth failure returns false.
        /// </summary>
        private bool ScheduleToolTableSyncRetry(CommandStatusType status)
        {
            int retryNumber;
            lock (toolTableSyncLock_)
            {
                if (disposed_)
                {
                    return false;
                }

                if (toolTableSyncRetryCount_ >= TOOL_TABLE_SYNC_MAX_RETRIES)
                {
                    log_.Warning("Tool table sync failed after {RetryCount} retries Status={Status}", toolTableSyncRetryCount_, status);
                    return false;
                }

                retryNumber = ++toolTableSyncRetryCount_;
            }

            log_.Warning("Tool table sync retry scheduled Retry={Retry} Status={Status} DelayMs={DelayMs}",
                retryNumber,
                status,
                TOOL_TABLE_SYNC_RETRY_DELAY_MS);

            // The timer runs on Scheduler.Default, so the resend can happen on a thread-pool
            // thread. Replacing Disposable cancels any earlier timer.
            toolTableSyncRetry_.Disposable = Observable
                .Timer(TimeSpan.FromMilliseconds(TOOL_TABLE_SYNC_RETRY_DELAY_MS), Scheduler.Default)
                .Subscribe(_ => SendToolTableUpdate());

            return true;
        }

        private void FinishToolTableSync()
        {
            bool runPendingSync;
            lock (toolTableSyncLock_)
            {
                if (disposed_)
                {
                    return;
                }

                // Reads the pending flag before clearing the state. A pending rerun then starts as
                // a brand-new sync, with its own retry count.
                runPendingSync = toolTableSyncPending_;
                toolTableSyncInFlight_ = false;
                toolTableSyncPending_ = false;
                toolTableSyncRetryCount_ = 0;
                toolTableSyncRetry_.Disposable = Disposable.Empty;
            }

            if (runPendingSync)
            {
                log_.Debug("Running pending tool table sync");
                SyncToolTable();
            }
        }

        private void ToolTableLoad_Callback(CommandStatusEventArgs obj)
        {
            log_.Information("Tool table load callback Status={Status} Ticket={TicketId}", obj.CommandStatus, obj.TicketId);
            // Finishes the sync whatever the load status is, so a failed load is not retried.
            FinishToolTableSync();
        }

        /// <summary>
        /// Releases the controller's resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the controller's resources
        /// </summary>
        /// <param name="disposing">Whether or not internal references should be disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            // Running this a second time does nothing. Setting disposed_ also makes later sync
            // calls, callbacks and retry timers return early.
            if (this.disposed_ == false)
            {
                if (disposing == true)
                {
                    this.cleanup_.Dispose();
                    this.toolTableSyncRetry_.Dispose();
                    this.toCache_.Dispose();
                }

                this.disposed_ = true;
            }
        }

        /// <summary>
        /// Gets the offset by index or returns null
        /// </summary>
        /// <param name="index">The index of the tool</param>
        /// <returns>The indexed tool offset or null</returns>
        public ToolOffset GetIndexedOffset(int index)
        {
            // Returns null rather than throwing for a tool index that is not cached.
            Optional<ToolOffset> lookup = this.toCache_.Lookup(index);
            if (lookup.HasValue)
            {
                return lookup.Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the active offset
        /// </summary>
        public ToolOffset GetActiveOffset() => this.GetIndexedOffset(this.positionProvider_.ActiveToolOffset.Index);

        /// <summary>
        /// Builds an entry from control data in machine units. A pocket of 0 becomes the tool
        /// number through the ToolOffset constructor.
        /// </summary>
        private void AddOrUpdateCacheFromToolData(ISourceUpdater<ToolOffset, int> innercache, ToolData tdata)
        {
            ToolOffset newOffset = new ToolOffset(tdata.Id,
                        new UnitizedPosition(this.positionProvider_.MachineLinearUnit,
                                             this.positionProvider_.MachineAngularUnit,
                                             tdata.Offset.ConvertToCncPosition()),
                        tdata.Pocket,
                        new UnitizedValue<double>(this.positionProvider_.MachineLinearUnit, tdata.Diameter),
                        tdata.Comment);

            Optional<ToolOffset> lookup = innercache.Lookup(tdata.Id);
            // Uses ToolOffset equality, which compares index, position, diameter and description.
            // Unchanged entries are skipped, so no needless change sets are emitted.
            if (lookup.HasValue && lookup.Value == newOffset)
            {
                return;
            }

            innercache.AddOrUpdate(newOffset);
        }

    }
}
