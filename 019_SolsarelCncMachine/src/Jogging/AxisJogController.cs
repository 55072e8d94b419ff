/*
 * Turns jog requests for one configured axis into axis jog, incremental-jog and abort commands on
 * the command service. It tracks the jog state, which input owns the jog, and the per-direction
 * enable flags. The sign of JogIncrementMagnitude picks the mode: negative means continuous
 * velocity jogs, and zero or positive means queued fixed-distance moves. Incremental moves are
 * sent one at a time, and status callbacks send the next one. UpdateEnable must be called from
 * outside to feed in global enable, task mode and homed axes; Enabled stays false until then.
 * AbortJog is the single place that returns to Idle and clears the owner, the queue and the
 * keepalive count.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Bellefen;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Bellefen.Service;
using Bellefen.Core;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Generic;
using Serilog;
using AxisPresenceFlags = Solsarel.Cnc.Machine.Pose.AxisPresenceFlags;
using AxisType = Solsarel.Cnc.Machine.Pose.AxisType;

namespace Solsarel.Cnc.Machine.Jogging
{
    /// <summary>
    /// Controls jogging operations along one assigned axis of machine movement
    /// </summary>
    public class AxisJogController : ReactiveObject, ICommandHandler<MachineAxisJogCommand>, IDisposable
    {
        /// <summary>
        /// Guards the move queue, JogState changes and the keepalive count. AbortJog is called
        /// while this lock is already held by Command_StatusCallback, which works because C# lock
        /// is re-entrant on the same thread.
        /// </summary>
        private readonly object syncroot_ = new object();
        private static readonly ILogger log_ = Log.ForContext<AxisJogController>();

        private bool disposed_ = false;
        private readonly IDisposable cleanup_ = null;

        private readonly ISchedulerProvider schedulerProvider_ = null;
        private readonly MachineAxisConfig axisConfig_ = null;
        private readonly ICommandService command_ = null;

        /// <summary>
        /// Pending incremental moves in request order. Element 0 is the move in flight; later ones
        /// wait until its DONE status arrives.
        /// </summary>
        private readonly List<JogCommand> jogCommands_ = new List<JogCommand>();
        private TaskMode taskMode_ = TaskMode.EMC_TASK_MODE_MANUAL;
        /// <summary>
        /// Starts at -1.0, so a new controller jogs continuously until a non-negative increment is
        /// set.
        /// </summary>
        private double jogIncrementMagnitude_ = -1.0;
        /// <summary>
        /// Counts continuous jog commands sent since the last AbortJog, only for throttled logging.
        /// </summary>
        private long continuousJogKeepaliveCount_ = 0;

        /// <summary>
        /// Gets the current source of the active jog activity
        /// </summary>
        public object ActiveJogInput
        {
            get => activeJogInput_;
            // Holds the Sender of the first accepted request. Requests from other senders are
            // dropped until AbortJog resets it to null.
            private set => this.RaiseAndSetIfChanged(ref activeJogInput_, value);
        }
        private object activeJogInput_ = null;

        /// <summary>
        /// Gets the index of the axis this instance is handling
        /// </summary>
        public int AxisIndex { get { return axisConfig_.Index.Value; } }

        /// <summary>
        /// Gets the coordinate of the assigned axis
        /// </summary>
        public string AxisCoordinate { get { return axisConfig_.Coordinate.Value; } }
        public AxisType AxisType { get; }

        /// <summary>
        /// Gets the configured maximum jog velocity for this axis
        /// </summary>
        public double MaxJogVelocity { get { return axisConfig_.MaxVelocity.Value; } }
        public AxisPresenceFlags RequiredHomedAxes { get; }

        /// <summary>
        /// Gets the current state of the jog execution
        /// </summary>
        public AxisJogState JogState
        {
            get => jogState_;
            private set => this.RaiseAndSetIfChanged(ref jogState_, value);
        }
        private AxisJogState jogState_ = AxisJogState.Idle;

        /// <summary>
        /// Gets an observable of the jog state value
        /// </summary>
        public IObservable<AxisJogState> JogStateObs { get; private set; }

        /// <summary>
        /// Negative selects continuous jogging. Zero or above selects incremental jogging of that
        /// distance in Execute. Changing the sign while jogging in the other mode aborts the jog,
        /// through the monitor built in the constructor.
        /// </summary>
        public double JogIncrementMagnitude
        {
            get => jogIncrementMagnitude_;
            set => this.RaiseAndSetIfChanged(ref jogIncrementMagnitude_, value);
        }

        public bool Enabled
        {
            get => enabled_;
            set => this.RaiseAndSetIfChanged(ref enabled_, value);
        }
        private bool enabled_ = false;

        public IObservable<bool> EnabledObs { get; private set; }
        public IObservable<bool> PositiveJogEnabled { get; private set; }
        public IObservable<bool> NegativeJogEnabled { get; private set; }

        /// <summary>
        /// Synchronous copies of the PositiveJogEnabled and NegativeJogEnabled streams, so Execute
        /// can test them without subscribing.
        /// </summary>
        private bool positiveJogEnabled_ = false;
        private bool negativeJogEnabled_ = false;

        public AxisJogController(
            ISchedulerProvider schedulerProvider,
            MachineAxisConfig axisConfig,
            ICommandService command)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            axisConfig_ = axisConfig ?? throw new ArgumentNullException(nameof(axisConfig));
            command_ = command ?? throw new ArgumentNullException(nameof(command));
            // Converts the configured coordinate list into a flag mask. UpdateEnable requires
            // every bit in it to be homed.
            RequiredHomedAxes = axisConfig_.JogRequiredHomeAxes.Value.ConvertCoordListToPresenceFlags();
            AxisType = axisConfig_.AxisType.Value.ConvertAxisTypeString();

            // Publish with an initial value makes late subscribers get the current value at once.
            // Each published stream is connected at the end of the constructor, so it is live
            // before any caller subscribes.
            IConnectableObservable<AxisJogState> jogStateConnectedObs =
                this.WhenAnyValue(x => x.JogState)
                    .StartWith(jogState_)
                    .ObserveOn(schedulerProvider_.Immediate)
                    .Publish(jogState_);
            JogStateObs = jogStateConnectedObs;

            IConnectableObservable<bool> enabledConnectedObs =
                this.WhenAnyValue(x => x.Enabled)
                    .StartWith(enabled_)
                    .ObserveOn(schedulerProvider_.Immediate)
                    .Publish(enabled_);
            EnabledObs = enabledConnectedObs;

            // A direction is allowed unless the axis is jogging the opposite way, and only while
            // enabled. For example, state Negative with Enabled true gives false for positive and
            // true for negative.
            IConnectableObservable<bool> positiveJogConnectedObs =
                JogStateObs
                    .Select(x => x != AxisJogState.Negative && x != AxisJogState.NegativeIncremental)
                    .CombineLatest(EnabledObs, (state, enabled) => state && enabled)
                    .DistinctUntilChanged()
                    .Do(x =>
                    {
                        // Runs only while the stream is connected, which lasts from construction
                        // until Dispose.
                        positiveJogEnabled_ = x;
                    })
                    .StartWith(positiveJogEnabled_)
                    .ObserveOn(schedulerProvider_.Immediate)
                    .Publish(positiveJogEnabled_);
            PositiveJogEnabled = positiveJogConnectedObs;

            IConnectableObservable<bool> negativeJogConnectedObs =
                JogStateObs
                    .Select(x => x != AxisJogState.Positive && x != AxisJogState.PositiveIncremental)
                    .CombineLatest(EnabledObs, (state, enabled) => state && enabled)
                    .DistinctUntilChanged()
                    .Do(x =>
                    {
                        negativeJogEnabled_ = x;
                    })
                    .StartWith(negativeJogEnabled_)
                    .ObserveOn(schedulerProvider_.Immediate)
                    .Publish(negativeJogEnabled_);
            NegativeJogEnabled = negativeJogConnectedObs;

            // Stops a jog whose mode no longer matches the sign of the new increment. A value of
            // exactly zero aborts nothing here.
            var jogIncrementMonitor = this.WhenAnyValue(x => x.JogIncrementMagnitude)
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe(newdist =>
                {
                    if (newdist < 0.0)
                    {
                        // Continuous only...
                        if (this.JogState == AxisJogState.PositiveIncremental ||
                            this.JogState == AxisJogState.NegativeIncremental)
                        {
                            AbortJog();
                        }
                    }
                    else if (newdist > 0.0)
                    {
                        // Incremental only...
                        if (this.JogState == AxisJogState.Positive ||
                            this.JogState == AxisJogState.Negative)
                        {
                            AbortJog();
                        }
                    }
                });

            // Holds every connection and the monitor subscription; Dispose releases them together.
            CompositeDisposable cleanUp = new CompositeDisposable();
            cleanUp.Add(jogStateConnectedObs.Connect());
            cleanUp.Add(enabledConnectedObs.Connect());
            cleanUp.Add(positiveJogConnectedObs.Connect());
            cleanUp.Add(negativeJogConnectedObs.Connect());
            cleanUp.Add(jogIncrementMonitor);

            cleanup_ = cleanUp;
        }

        /// <summary>
        /// Handles a jog request. For example, JogPositive false with Velocity 50 or -50 yields
        /// -50, because the sign always comes from JogPositive. An increment of 0 or more queues a
        /// move of that distance; otherwise a continuous jog is sent. The continuous path aborts
        /// instead when the requested direction's flag is cleared, so the jog never reverses
        /// directly.
        /// </summary>
        public void Execute(MachineAxisJogCommand jogCommand)
        {
            // A null command and a command with no Sender both throw, since the Sender is needed
            // for ownership.
            if (jogCommand?.Sender == null)
            {
                throw new ArgumentNullException(nameof(jogCommand));
            }

            // A stop request, or any request while disabled, aborts whatever jog is active,
            // whatever its Sender.
            if (jogCommand.Stop || !enabled_)
            {
                // Always stop movement request...
                AbortJog();
                return;
            }

            // Block simultaneous jog requests from multiple jog sources...
            if (this.ActiveJogInput == null)
            {
                // The first sender claims the jog; later requests must come from the same object
                // reference to be accepted.
                this.ActiveJogInput = jogCommand.Sender;
            }
            else if (this.ActiveJogInput != jogCommand.Sender)
            {
                // Not a new request...
                return;
            }

            // Determine velocity to jog at...
            double velocity = jogCommand.JogPositive ?
                Math.Abs(jogCommand.Velocity) :
                -1.0 * Math.Abs(jogCommand.Velocity);

            // Send the appropriate command...
            if (this.JogIncrementMagnitude >= 0.0)
            {
                // Incremental movement configured...
                EnqueueIncrementalJog(velocity, JogIncrementMagnitude);
            }
            else
            {
                // Continuous movement configured...
                if (((this.JogState != AxisJogState.Idle) &&
                     jogCommand.JogPositive && !positiveJogEnabled_) ||
                    (!jogCommand.JogPositive && !negativeJogEnabled_))
                {
                    // Cannot change direction while jogging; stop jog...
                    AbortJog();
                    // The abort has already cleared ownership, so the next request starts fresh
                    // from Idle.
                    return;
                }

                // Determine the jog command...
                SendContinousJog(velocity);
            }
        }

        /// <summary>
        /// Sends the continuous jog command on every call, so repeated Execute calls from the
        /// owning input act as keepalives. If the task is not in manual mode, a mode change is
        /// requested first, in the same locked step.
        /// </summary>
        private void SendContinousJog(double velocity)
        {
            lock (syncroot_)
            {
                // True when a manual-mode request was sent during this call. It is logged as
                // RequestedManualMode.
                bool manualModeCommandRejected = false;
                if (taskMode_ != TaskMode.EMC_TASK_MODE_MANUAL)
                {
                    command_.SendEmcTaskSetMode(TaskMode.EMC_TASK_MODE_MANUAL);
                    manualModeCommandRejected = true;
                }

                // Continuous movement...
                JogState = velocity < 0.0 ?
                    AxisJogState.Negative :
                    AxisJogState.Positive;
                command_.SendEmcAxisJog(AxisIndex, velocity);
                continuousJogKeepaliveCount_++;
                // Logs the first keepalive and then every hundredth, such as counts 1, 100 and
                // 200.
                if (continuousJogKeepaliveCount_ == 1 ||
                    continuousJogKeepaliveCount_ % 100 == 0)
                {
                    log_.Debug(
                        "Continuous jog keepalive Axis={Axis} Coordinate={Coordinate} Count={Count} " +
                        "Velocity={Velocity} State={State} Enabled={Enabled} ActiveInput={ActiveInput} " +
                        "TaskMode={TaskMode} RequestedManualMode={RequestedManualMode} CommandReady={CommandReady}",
                        AxisIndex,
                        AxisCoordinate,
                        continuousJogKeepaliveCount_,
                        velocity,
                        JogState,
                        Enabled,
                        ActiveJogInput?.GetType().Name ?? "None",
                        taskMode_,
                        manualModeCommandRejected,
                        command_.Ready);
                }
            }
        }

        /// <summary>
        /// Sets the incremental state and appends the move. The move is sent only when the queue
        /// was empty before the append; otherwise it waits for Command_StatusCallback to send it.
        /// </summary>
        private void EnqueueIncrementalJog(double velocity, double distance)
        {
            lock (syncroot_)
            {
                JogState = velocity < 0.0 ? AxisJogState.NegativeIncremental : AxisJogState.PositiveIncremental;

                if (this.taskMode_ != TaskMode.EMC_TASK_MODE_MANUAL)
                {
                    command_.SendEmcTaskSetMode(TaskMode.EMC_TASK_MODE_MANUAL);
                }

                JogCommand jogCommand = new JogCommand()
                {
                    Velocity = velocity,
                    Distance = distance,
                };
                jogCommands_.Add(jogCommand);
                // A count of 1 means this move is the only one, so nothing else is in flight.
                if (jogCommands_.Count <= 1)
                {
                    SendIncrementalJogCommand(jogCommand);
                }
            }
        }

        /// <summary>
        /// Recomputes Enabled from the global switch, command readiness and homing. It also stores
        /// the task mode, which the send methods check before requesting manual mode.
        /// </summary>
        public void UpdateEnable(
            bool globalJogEnable,
            TaskMode mode,
            AxisPresenceFlags homedAxesMask,
            string trigger = null)
        {
            taskMode_ = mode;
            // For example, required X|Z with only X homed gives X, which is not X|Z, so the axis
            // stays disabled. A required mask of None always passes.
            bool requiredAxesHomed = (homedAxesMask & RequiredHomedAxes) == RequiredHomedAxes;
            bool nextEnabled = globalJogEnable && command_.Ready && requiredAxesHomed;

            if (nextEnabled != Enabled)
            {
                log_.Debug(
                    "Jog enable transition Axis={Axis} Coordinate={Coordinate} Trigger={Trigger} " +
                    "Previous={Previous} Next={Next} GlobalEnable={GlobalEnable} " +
                    "CommandReady={CommandReady} HomedAxes={HomedAxes} " +
                    "RequiredHomedAxes={RequiredHomedAxes} RequiredAxesHomed={RequiredAxesHomed} " +
                    "TaskMode={TaskMode} JogState={JogState} ActiveInput={ActiveInput}",
                    AxisIndex,
                    AxisCoordinate,
                    trigger ?? "Unknown",
                    Enabled,
                    nextEnabled,
                    globalJogEnable,
                    command_.Ready,
                    homedAxesMask,
                    RequiredHomedAxes,
                    requiredAxesHomed,
                    mode,
                    JogState,
                    ActiveJogInput?.GetType().Name ?? "None");
                // Any transition calls AbortJog, including a switch to enabled. That clears the
                // owner and the queue, even though the abort command is sent only when not Idle.
                Enabled = nextEnabled;
                // Abort active jog if disabled...
                AbortJog();
            }
        }

        /// <summary>
        /// Stores the returned ticket on the move so Command_StatusCallback can match status
        /// reports to queued entries.
        /// </summary>
        private void SendIncrementalJogCommand(JogCommand cmd)
        {
            // Jog positive/negative set distance/velocity...
            cmd.TicketId = command_.SendEmcAxisIncrJog(
                AxisIndex,
                cmd.Velocity,
                cmd.Distance,
                Command_StatusCallback);
        }

        /// <summary>
        /// Stops any active jog within the assigned axis
        /// </summary>
        public void AbortJog()
        {
            lock (syncroot_)
            {
                // The abort command and the Idle transition happen only when a jog is active. The
                // cleanup below always runs.
                if (this.JogState != AxisJogState.Idle)
                {
                    log_.Debug(
                        "Jog abort Axis={Axis} Coordinate={Coordinate} State={State} Enabled={Enabled} " +
                        "ActiveInput={ActiveInput} ContinuousKeepalives={ContinuousKeepalives}",
                        AxisIndex,
                        AxisCoordinate,
                        JogState,
                        Enabled,
                        ActiveJogInput?.GetType().Name ?? "None",
                        continuousJogKeepaliveCount_);
                    command_.SendEmcAxisAbort(AxisIndex);
                    JogState = AxisJogState.Idle;
                }
                ActiveJogInput = null;
                jogCommands_.Clear();
                continuousJogKeepaliveCount_ = 0;
            }
        }

        /// <summary>
        /// Matches the status report to a queued move by ticket. A DONE status removes the move and
        /// sends the next, or aborts once the queue is empty.
        /// </summary>
        private void Command_StatusCallback(CommandStatusEventArgs e)
        {
            JogCommand curCommand = null;
            lock (syncroot_)
            {
                int index = 0;
                for (index = 0; index < jogCommands_.Count; index++)
                {
                    if (e.TicketId == jogCommands_[index].TicketId)
                    {
                        curCommand = jogCommands_[index];
                        break;
                    }
                }

                // Reports for tickets no longer queued, such as after an abort cleared the list,
                // are dropped.
                if (curCommand == null)
                {
                    // Ignore command...
                    return;
                }

                // Any of these three statuses for a tracked move ends the whole sequence through
                // AbortJog.
                if ((e.CommandStatus == CommandStatusType.RCS_ERROR) ||
                    (e.CommandStatus == CommandStatusType.RCS_EXEC) ||
                    (e.CommandStatus == CommandStatusType.RCS_CANCELLED))
                {
                    AbortJog();
                }
                else if (e.CommandStatus == CommandStatusType.RCS_DONE)
                {
                    // index still points at the matched entry because the search loop broke there.
                    jogCommands_.RemoveAt(index);
                    if (jogCommands_.Count == 0)
                    {
                        // Done with all moves in queue...
                        AbortJog();
                        return;
                    }

                    // Send next queued movement...
                    SendIncrementalJogCommand(jogCommands_.First());
                }
            }
        }

        #region IDisposable interface

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the stream connections only on the first explicit dispose. disposed_ is set
        /// even when called with disposing false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_ && disposing)
            {
                cleanup_.Dispose();
            }

            disposed_ = true;
        }

        #endregion

        /// <summary>
        /// One queued incremental move. Its TicketId is used to match status reports.
        /// </summary>
        private class JogCommand : BellefenCommand
        {
            public double Distance { get; set; }
            public double Velocity { get; set; }
        }
    }
}
