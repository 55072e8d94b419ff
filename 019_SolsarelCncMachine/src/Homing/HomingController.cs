/*
 * Coordinates machine homing by turning a homing request into a queue of mode-change, unhome and
 * home commands, sending them through the command service, and retiring them as status events
 * arrive. The constructor wires readiness, task, interpreter and motion status into observables
 * that set Enabled, refresh each axis's CanHome flag and abort the queue when fault-related inputs
 * change. Execute, the command-status callback and the axis and task-mode event handlers all edit
 * the shared command list under one lock and collect retired ticket ids. Those ids are reported to
 * the command service only after the lock is released. An all-axes request unhomes every axis,
 * then homes them one homing-sequence step at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DynamicData;

using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Bellefen;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;
using Bellefen.Core;
using Bellefen.Service;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using AxisPresenceFlags = Solsarel.Cnc.Machine.Pose.AxisPresenceFlags;

namespace Solsarel.Cnc.Machine.Homing
{
    public class HomingController : ReactiveObject, ICommandHandler<MachineHomingCommand>, IHomingStatusProvider, IDisposable
    {
        #region Data members

        private readonly ISchedulerProvider schedulerProvider_;
        private readonly IEnumerable<MachineAxisConfig> axesConfigs_;

        private readonly MachineConfigTopic configTopic_;
        private readonly MotionStatusTopic motionTopic_;
        private readonly TaskStatusTopic taskTopic_;
        private readonly InterpStatusTopic interpTopic_;
        private readonly ICommandService command_;

        private readonly IHomingPrechecker homingPrechecker_;

        private readonly IDisposable cleanup_;

        /// <summary>
        /// Distinct homing sequence numbers from the axis configs, kept in ascending order. For
        /// example, configs with sequences 1, 0 and 1 give [0, 1].
        /// </summary>
        private readonly List<int> homingSequence_ = new List<int>();

        /// <summary>
        /// Idle for single-axis requests and after any reset. An all-axes request sets Unhoming,
        /// and UpdateHomingSequenceLocked moves it to Homing once every axis reports unhomed.
        /// </summary>
        private AutoHomingState autoHomingState_;
        /// <summary>
        /// Position in homingSequence_ (not a sequence number) of the step currently being homed.
        /// </summary>
        private int homingSequenceIndex_ = 0;
        /// <summary>
        /// Timeout of the last request, reused for home commands that the auto cycle enqueues
        /// later, after Execute has returned.
        /// </summary>
        private int commandedTimeout_ = 0;

        /// <summary>
        /// Guards commandList_ and the sequence state. Every method ending in Locked expects the
        /// caller to already hold it.
        /// </summary>
        private readonly object commandListLock_ = new object();
        private readonly List<HomingCommand> commandList_ = new List<HomingCommand>();

        private bool disposed_;

        #endregion // Data members

        #region Constructors

        /// <summary>
        /// The prechecker is optional; when it is null, Execute skips the extra check.
        /// </summary>
        public HomingController(
            ISchedulerProvider schedulerProvider,
            IEnumerable<MachineAxisConfig> axes,
            StatusService status,
            ICommandService command,
            IHomingPrechecker homningPrechecker = null )
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException( nameof( schedulerProvider ) );
            axesConfigs_ = axes ?? throw new ArgumentNullException( nameof( axes ) );
            configTopic_ = status?.MachineConfigTopic ?? throw new ArgumentNullException( nameof( status ) );
            motionTopic_ = status?.MotionStatusTopic ?? throw new ArgumentNullException( nameof( status ) );
            taskTopic_ = status?.TaskStatusTopic ?? throw new ArgumentNullException( nameof( status ) );
            interpTopic_ = status?.InterpStatusTopic ?? throw new ArgumentNullException( nameof( status ) );
            command_ = command ?? throw new ArgumentNullException( nameof( command ) );

            homingPrechecker_ = homningPrechecker;

            // Each time combined config/motion readiness changes, including the initial value,
            // InitializeAxesImp re-reads the axis mask, resyncs axis states and aborts the queue.
            // Publish with an initial value lets late subscribers get the current state.
            var ready = this.WhenAnyValue(
                    x => x.configTopic_.Ready,
                    x => x.motionTopic_.Ready,
                    ( config, motion ) => config && motion )
                .ObserveOn( Scheduler.Immediate )
                .DistinctUntilChanged()
                .StartWith( configTopic_.Ready && motionTopic_.Ready )
                .Do( rdy => InitializeAxesImp( rdy ) )
                .Publish( configTopic_.Ready && motionTopic_.Ready );

            var activeAxesObs = ready.Select( _ => ActiveAxes ).Publish( ActiveAxes );
            ActiveAxesObs = activeAxesObs;

            var homedAxesMask = this.WhenAnyValue( x => x.HomedAxesMaskProp )
                .StartWith( default( AxisPresenceFlags ) )
                .ObserveOn( Scheduler.Immediate )
                .DistinctUntilChanged()
                .Publish( homedAxesMask_ );
            HomedAxesMask = homedAxesMask;

            // The "All" row is marked Homed only when the homed mask exactly equals ActiveAxes. An
            // extra homed bit outside the active mask would also make this false.
            var allAxesHomedObs = homedAxesMask.Select( x => x == ActiveAxes )
                .Do( x =>
                {
                    AllAxesHomed = x;
                    allAxesStatus_.State = AllAxesHomed ? HomingState.Homed : HomingState.Unhomed;
                } )
                .ObserveOn( Scheduler.Immediate )
                .StartWith( false )
                .DistinctUntilChanged()
                .Publish( AllAxesHomed );
            AllAxesHomedObs = allAxesHomedObs;

            var channelReady = this.WhenAnyValue( x => x.command_.Ready,
                    x => x.interpTopic_.Ready,
                    x => x.taskTopic_.Ready,
                    ( cmd, interp, task ) => cmd && interp && task )
                .StartWith( false )
                .ObserveOn( Scheduler.Immediate )
                .DistinctUntilChanged()
                .Publish( command_.Ready && interpTopic_.Ready && taskTopic_.Ready );

            var taskState = Observable.FromEventPattern(
                    h => taskTopic_.TaskStateChanged += h,
                    h => taskTopic_.TaskStateChanged -= h )
                .ObserveOn( Scheduler.Immediate )
                .Select( _ => taskTopic_.TaskState == TaskState.On )
                .StartWith( taskTopic_.TaskState == TaskState.On )
                .DistinctUntilChanged()
                .Publish( taskTopic_.TaskState == TaskState.On );

            // True while the task reports Done or Error. It feeds only the fault stream below.
            var taskExecState = Observable.FromEventPattern(
                    h => taskTopic_.ExecStateChanged += h,
                    h => taskTopic_.ExecStateChanged -= h )
                .ObserveOn( Scheduler.Immediate )
                .Select( _ => taskTopic_.ExecState == TaskExecState.Done || taskTopic_.ExecState == TaskExecState.Error )
                .DistinctUntilChanged()
                .StartWith( false );

            // On a task-mode event, the handler runs before true is emitted; this stream only
            // triggers a refresh of the home enables.
            var taskMode = Observable.FromEventPattern(
                    h => taskTopic_.TaskModeChanged += h,
                    h => taskTopic_.TaskModeChanged -= h )
                .ObserveOn( Scheduler.Immediate )
                .Do( _ => HandleTaskModeChanged() )
                .Select( _ => true );

            var motionError = Observable.FromEventPattern(
                    h => motionTopic_.MotionProcessingStatusChanged += h,
                    h => motionTopic_.MotionProcessingStatusChanged -= h )
                .ObserveOn( Scheduler.Immediate )
                .Select( _ => motionTopic_.State == RcsStatus.Error )
                .DistinctUntilChanged()
                .StartWith( false );

            var interpState = Observable.FromEventPattern(
                    h => interpTopic_.StateChanged += h,
                    h => interpTopic_.StateChanged -= h )
                .ObserveOn( Scheduler.Immediate )
                .Select( _ => interpTopic_.State == InterpState.Idle )
                .DistinctUntilChanged()
                .StartWith( interpTopic_.State == InterpState.Idle );

            // Enabling also requires that no automatic homing cycle is in progress.
            var autoHome = this.WhenAnyValue( x => x.autoHomingState_ )
                .Select( x => x == AutoHomingState.Idle )
                .ObserveOn( Scheduler.Immediate )
                .DistinctUntilChanged()
                .StartWith( true );

            // The combined value is true when readiness, channel or task-on is lost, or when the
            // exec state is Done/Error or motion is in error. The subscriber ignores the value, so
            // every change, including the initial false, aborts all queued commands.
            var anyFault = ready.CombineLatest( channelReady, taskState, taskExecState, motionError,
                    ( mtn, chnl, tskstate, tskexec, mtErr ) => ( !mtn || !chnl || !tskstate ) || tskexec || mtErr )
                .DistinctUntilChanged()
                .StartWith( false );

            // Enabled and the "All" row's CanHome are both driven from this single combined
            // condition.
            var allGood = ready.CombineLatest( channelReady, taskState, interpState, autoHome,
                    ( mtn, chnl, tskState, intrdy, ahome ) => EvaluateEnable( mtn, chnl, tskState, intrdy, ahome ) )
                .ObserveOn( Scheduler.Immediate )
                .DistinctUntilChanged()
                .StartWith( false )
                .Do( x =>
                {
                    Enabled = x;
                    allAxesStatus_.CanHome = x;
                } )
                .Publish( Enabled );

            EnabledObs = allGood;

            // Subscribes to HomingStatusChanged on each motion axis in the live axis list. Each
            // event resyncs that axis and may advance the homing cycle.
            var axisHomingState = motionTopic_.Axes.Connect()
                .MergeMany( axis => Observable.FromEventPattern(
                        h => axis.HomingStatusChanged += h,
                        h => axis.HomingStatusChanged -= h )
                    .Select( _ => axis.Homed )
                    .Do( _ => HandleAxisHomingStatusChanged( axis ) )
                    .ObserveOn( Scheduler.Immediate )
                );

            // Any change in enable, task state, task mode or any axis's homing status recomputes
            // the per-axis CanHome gating.
            var srcList = new[] { allGood,
                    taskState,
                    taskMode,
                    axisHomingState }
                .Merge()
                .ObserveOn( Scheduler.Immediate )
                .Subscribe( _ => UpdateHomeEnables( Enabled ) );

            // This must run before the connects below: InitializeAxesImp and the all-homed handler
            // touch axes_ and allAxesStatus_, and those fire as soon as the streams connect.
            InitializeAxesList( axesConfigs_ );

            // Disposables
            var disp = new System.Reactive.Disposables.CompositeDisposable();

            disp.Add( ready.Connect() );
            disp.Add( channelReady.Connect() );
            disp.Add( taskState.Connect() );
            // Subscribing here starts the fault stream; its StartWith(false) immediately triggers
            // one abort.
            disp.Add( anyFault.Subscribe( _ => AbortAndUpdateAll() ) );
            disp.Add( allGood.Connect() );
            disp.Add( srcList );
            disp.Add( activeAxesObs.Connect() );
            disp.Add( homedAxesMask.Connect() );
            disp.Add( allAxesHomedObs.Connect() );

            cleanup_ = disp;
        }

        #endregion // Constructors

        #region Public properties

        /// <summary>
        /// The first entry is the "All" summary row, with index -1. The remaining rows are the
        /// configured axes in config order.
        /// </summary>
        public IObservableList<AxisHomingStatus> Axes => axes_.AsObservableList();

        public bool Enabled 
        {
            get => enabled_;
            private set => this.RaiseAndSetIfChanged( ref enabled_, value );
        }

        public IObservable<bool> EnabledObs { get; }

        /// <summary>
        /// Recomputed from the config topic's axis mask each time readiness turns true.
        /// </summary>
        public AxisPresenceFlags ActiveAxes { get; private set; }

        public IObservable<AxisPresenceFlags> ActiveAxesObs { get; private set; }

        /// <summary>
        /// Bit n is set when the axis with index n is Homed. The setter raises property change so
        /// the HomedAxesMask stream emits.
        /// </summary>
        private AxisPresenceFlags HomedAxesMaskProp
        {
            get => homedAxesMask_;
            set => this.RaiseAndSetIfChanged( ref homedAxesMask_, value );
        }

        public IObservable<AxisPresenceFlags> HomedAxesMask { get; private set; }

        public bool AllAxesHomed { get; private set; }

        public IObservable<bool> AllAxesHomedObs { get; private set; }

        public IObservableList<AxisHomingCommandHandler> AxisCommandHandlers => axisCommandHandlers_.AsObservableList();

        #endregion // Public properties

        #region Public methods

        /// <summary>
        /// Requests are ignored while not Enabled or when the prechecker refuses. A valid request
        /// replaces everything already queued; earlier tickets are reported as aborted.
        /// </summary>
        public void Execute( MachineHomingCommand command )
        {
            if (command == null || !Enabled)
            { return; }

            if (homingPrechecker_ != null && !homingPrechecker_.VerifyCanHome( this, command ))
            { return; }

            var retirements = new CommandRetirements();

            lock (commandListLock_)
            {
                // Retire all previously enqueued commands, since we are about to enqueue
                // a new command and would have to retire them in the next operation anyway.
                ResetCommandsLocked( retirements.Aborted );
                // Queued only when the task is not already in Manual mode. The send loop sends it
                // alone and waits for it to finish.
                EnqueueModeChange();

                commandedTimeout_ = command.TimeoutMs;

                // Enqueue the homing commands
                foreach (var simAxis in axes_.Items.Where( x => x.IsFaked && x.State != HomingState.Homed ))
                {
                    EnqueueHomeCommand( simAxis.Index, command.TimeoutMs );
                }

                // axes_.Count includes the "All" row, so the upper bound is the number of
                // configured axes plus one. Any index outside the range, such as -1, selects the
                // all-axes path.
                if (command.AxisIndex >= 0 && command.AxisIndex < axes_.Count)
                {
                    var axis = axes_.Items.FirstOrDefault( x => x.Index == command.AxisIndex );

                    if (axis == null)
                    {
                        // No configured axis has this index. The whole queue, including the mode
                        // change and faked-axis homes just added, is dropped.
                        ResetCommandsLocked( retirements.Aborted );
                    }
                    else
                    {
                        // This is a single axis request, so start the homing sequence at that axis.
                        homingSequenceIndex_ = homingSequence_.IndexOf( axis.HomingSequence );

                        // An axis that is currently homing is not unhomed first; only a home is
                        // queued for it.
                        if (axis.State != HomingState.Homing)
                        { EnqueueUnhomeCommand( axis.Index, command.TimeoutMs ); }

                        if (command.Home)
                        { EnqueueHomeCommand( axis.Index, command.TimeoutMs ); }
                    }
                }
                else
                {
                    // This is an all-axes command so start the homing sequence at the front.
                    homingSequenceIndex_ = 0;
                    // autoHomingState_ stays Idle on the single-axis path, so the sequence is
                    // never advanced past the requested axis.
                    autoHomingState_ = AutoHomingState.Unhoming;

                    // Enqueue the unhoming commands
                    foreach (var axis in axes_.Items.Where( x => x.Index >= 0 ))
                    {
                        EnqueueUnhomeCommand( axis.Index, command.TimeoutMs );

                        // Only axes in the first sequence step get a home now. Later steps are
                        // enqueued by UpdateHomingSequenceLocked as earlier steps finish.
                        if (axis.HomingSequence == homingSequence_[homingSequenceIndex_] && command.Home)
                        { EnqueueHomeCommand( axis.Index, command.TimeoutMs ); }
                    }
                }

                // Sort command list according to command priority
                commandList_.Sort();

                SendAllAvailableCommandsLocked( retirements );
            }

            // Runs outside the lock so calls into the command service are not made while holding
            // commandListLock_.
            ApplyCommandRetirements( retirements );
        }

        #endregion // Public methodss

        #region InitAxes

        private static bool EvaluateEnable( bool motion, bool channel, bool taskstate, bool interpstate, bool autohome )
        {
            return motion && channel && taskstate && interpstate && autohome;
        }

        /// <summary>
        /// The "All" row uses index and sequence -1, which every per-axis loop skips through its
        /// Index &gt;= 0 checks. Faked axes get a status row but no command handler.
        /// </summary>
        private void InitializeAxesList( IEnumerable<MachineAxisConfig> axesConfigs )
        {
            allAxesStatus_ = new AxisHomingStatus( "All", -1, -1, false );
            axes_.Add( allAxesStatus_ );
            axisCommandHandlers_.Add( new AxisHomingCommandHandler( schedulerProvider_, allAxesStatus_, this ) );

            foreach (var axisConfig in axesConfigs)
            {
                // Reading .Value here assumes each config supplies sequence, coordinate and index.
                var sequence = axisConfig.HomingConfig.Sequence.Value;
                var status = new AxisHomingStatus(
                    axisConfig.Coordinate.Value.Trim().ToUpperInvariant(),
                    axisConfig.Index.Value,
                    sequence,
                    axisConfig.AxisIsFaked );

                if (!homingSequence_.Contains( sequence ))
                {
                    homingSequence_.Add( sequence );
                    homingSequence_.Sort();
                }

                axes_.Add( status );

                if (!axisConfig.AxisIsFaked)
                {
                    var handler = new AxisHomingCommandHandler( schedulerProvider_, status, this );
                    axisCommandHandlers_.Add( handler );
                }
            }
        }

        /// <summary>
        /// Runs on every readiness change. Whether or not readiness is true, it ends by aborting
        /// all queued commands, so a request never survives a readiness change.
        /// </summary>
        private void InitializeAxesImp( bool rdy )
        {
            if (rdy)
            {
                ActiveAxes = configTopic_.AxisMask.ConvertToCncAxisPresenceFlags();

                foreach (var axis in axes_.Items)
                {
                    if (axis.Index >= 0)
                    {
                        // Motion axes are matched to status rows by index, not by position.
                        var mtAxis = motionTopic_.Axes.Items.FirstOrDefault( x => x.Index == axis.Index );
                        axis.SyncState( mtAxis.Homed, mtAxis.Homing );
                    }
                }
            }

            AbortAndUpdateAll();
        }

        #endregion // InitAxes

        #region Motion event handling

        private void UpdateAxisMasks( AxisHomingStatus axis )
        {
            // For example, Index 2 gives the bit 0b100. Homed sets that bit; every other state
            // clears it.
            var mask = ( AxisPresenceFlags )( 1 << axis.Index );

            if (axis.State == HomingState.Homed)
            {
                HomedAxesMaskProp |= mask;
                return;
            }

            HomedAxesMaskProp = HomedAxesMaskProp & ~mask;
        }

        /// <summary>
        /// Worked example: X (sequence 0) is Homed, Y (1) and Z (2) are not, so minBad = 1. Y may
        /// home if enabled, Z may not, and X stays enabled because it is homed. If every axis is
        /// homed, minBad stays Int32.MaxValue and all axes pass the gate.
        /// </summary>
        private void UpdateHomeEnables( bool controlEnabled )
        {
            int minBad = Int32.MaxValue;

            // Find the lowest sequence number in which any axis has not been completely homed
            // This will serve as the gate for enabling un-homed home buttons.
            foreach (var axis in axes_.Items)
            {
                if (axis.Index >= 0 && axis.State != HomingState.Homed && axis.HomingSequence < minBad)
                { minBad = axis.HomingSequence; }
            }

            foreach (var axis in axes_.Items)
            {
                if (axis.Index >= 0)
                {
                    // Homed axes keep CanHome true even while the controller is disabled.
                    axis.CanHome = (controlEnabled && axis.HomingSequence <= minBad) || (axis.State == HomingState.Homed);
                    UpdateAxisMasks( axis );
                }
            }

            this.RaisePropertyChanged( nameof( HomedAxesMask ) );
        }


        /// <summary>
        /// Reaching Manual mode counts as completion of any queued mode change, whether or not its
        /// own status callback has arrived. Other modes are ignored here.
        /// </summary>
        private void HandleTaskModeChanged()
        {
            if (taskTopic_.TaskMode != TaskMode.Manual)
            { return; }

            var retirements = new CommandRetirements();

            lock( commandListLock_ )
            {
                RetireCommandsLocked( x => x.CommandType == HomingCommandType.ChangeMode, retirements.Satisfied );
                SendAllAvailableCommandsLocked( retirements );
            }

            ApplyCommandRetirements( retirements );
        }

        /// <summary>
        /// Called for every homing-status event. A command counts as satisfied when the axis
        /// reaches the target state, not only when the command service confirms it.
        /// </summary>
        private void HandleAxisHomingStatusChanged( AxisMotionStatus axis )
        {
            var retirements = new CommandRetirements();

            lock (commandListLock_)
            {
                var haxis = axes_.Items.FirstOrDefault( x => x.Index == axis.Index );

                // An unknown axis index returns with nothing retired, so skipping
                // ApplyCommandRetirements loses nothing.
                if (haxis == null)
                    return;

                haxis.SyncState( axis.Homed, axis.Homing );

                if (haxis.State == HomingState.Unhomed)
                {
                    RetireCommandsLocked( x => x.CommandType == HomingCommandType.Unhome && x.AxisIndex == haxis.Index, retirements.Satisfied );
                }
                else if (haxis.State == HomingState.Homed)
                {
                    RetireCommandsLocked( x => x.CommandType == HomingCommandType.Home && x.AxisIndex == haxis.Index, retirements.Satisfied );
                }

                UpdateHomingSequenceLocked( retirements );
            }

            ApplyCommandRetirements( retirements );
        }

        #endregion // Motion Event Handling

        #region Command Handling

        #region Send Commands

        /// <summary>
        /// The returned ticket is stored so Command_StatusCallback can match responses. Mode-change
        /// commands go through SendModeChange instead.
        /// </summary>
        private void SendHomeCommand( HomingCommand cmd )
        {
            if (cmd.CommandType == HomingCommandType.Home)
            { cmd.TicketId = command_.SendEmcAxisHome( cmd.AxisIndex, Command_StatusCallback, cmd.TimeoutMs ); }
            else if (cmd.CommandType == HomingCommandType.Unhome)
            { cmd.TicketId = command_.SendEmcAxisUnHome( cmd.AxisIndex, Command_StatusCallback, cmd.TimeoutMs ); }
        }

        private void SendModeChange( HomingCommand cmd )
        {
            // The mode change reuses the command's fixed timeout. Completion is handled either
            // here by ticket or by HandleTaskModeChanged.
            cmd.TicketId = command_.SendEmcTaskSetMode( TaskMode.Manual, Command_StatusCallback, cmd.TimeoutMs, "execute" );
        }

        #endregion // Send Commands

        #region Command Responses

        /// <summary>
        /// Responses whose ticket matches no queued command, for example after a reset, are
        /// ignored.
        /// </summary>
        private void Command_StatusCallback( CommandStatusEventArgs e )
        {
            var retirements = new CommandRetirements();

            lock( commandListLock_ )
            {
                int cmdIdx = 0;
                HomingCommand cmd = null;

                for (cmdIdx = 0; cmdIdx < commandList_.Count; ++cmdIdx)
                {
                    if (e.TicketId != commandList_[cmdIdx].TicketId)
                    { continue; }

                    cmd = commandList_[cmdIdx];
                    break;
                }

                if (cmd == null)
                { return; }

                // If we get an
                // abort message, we should abort all commands and reset the queue.
                // If we get an executing response, do nothing and wait for the done message.
                // Otherwise, remove the ticket from the queue and continue executing.
                if (e.CommandStatus == CommandStatusType.AbortedByMessage ||
                    e.CommandStatus == CommandStatusType.AbortedByTask ||
                    e.CommandStatus == CommandStatusType.Error)
                {
                    // One failed or aborted command clears the whole queue and returns the cycle
                    // to Idle. The remaining sent tickets are reported as aborted.
                    ResetCommandsLocked( retirements.Aborted );
                }
                else if (e.CommandStatus != CommandStatusType.Executing)
                {
                    // The completed command is removed directly without recording its ticket,
                    // since the service already reported its outcome.
                    commandList_.RemoveAt( cmdIdx );

                    if (cmd.CommandType == HomingCommandType.ChangeMode)
                    {
                        // We just successfully changed the task mode, so resend the other commands.
                        SendAllAvailableCommandsLocked( retirements );
                    }
                    else
                    {
                        UpdateHomingSequenceLocked( retirements );
                    }
                }
            }

            ApplyCommandRetirements( retirements );
        }

        #endregion // Command Responses

        #region Command Queueing

        /// <summary>
        /// Called only inside the lock from Execute. At most one mode change is ever queued, with a
        /// fixed 2000 ms timeout.
        /// </summary>
        private void EnqueueModeChange()
        {
            if (taskTopic_.TaskMode != TaskMode.Manual &&
                !commandList_.Any( x => x.CommandType == HomingCommandType.ChangeMode ))
            {
                var cmd = new HomingCommand()
                {
                    CommandType = HomingCommandType.ChangeMode,
                    TimeoutMs = 2000
                };

                commandList_.Add( cmd );
            }
        }

        /// <summary>
        /// Because of the duplicate check, re-enqueuing the same step's homes during the auto cycle
        /// adds nothing if they are still queued.
        /// </summary>
        private void EnqueueHomeCommand( int axisIndex, int timeoutMs )
        {
            // Avoid queuing two of the same command
            if (commandList_.Any( x => x.CommandType == HomingCommandType.Home && x.AxisIndex == axisIndex ))
            { return; }

            var cmd = new HomingCommand()
            {
                CommandType = HomingCommandType.Home,
                AxisIndex = axisIndex,
                TimeoutMs = timeoutMs
            };

            commandList_.Add( cmd );
        }

        private void EnqueueUnhomeCommand( int axisIndex, int timeoutMs )
        {
            // Avoid queuing two of the same command
            if (commandList_.Any( x => x.CommandType == HomingCommandType.Unhome && x.AxisIndex == axisIndex ))
            { return; }

            var cmd = new HomingCommand()
            {
                CommandType = HomingCommandType.Unhome,
                AxisIndex = axisIndex,
                TimeoutMs = timeoutMs
            };

            commandList_.Add( cmd );
        }

        /// <summary>
        /// Drives the all-axes cycle. While unhoming, it waits until every axis reads Unhomed.
        /// While homing, it waits until the current step is fully homed, then moves to the next
        /// step that still has unhomed axes and enqueues their homes.
        /// </summary>
        private void UpdateHomingSequenceLocked( CommandRetirements retirements )
        {
            if (autoHomingState_ == AutoHomingState.Idle)
            {
                // No automatic homing cycle is running, no need to update the homing sequence.
                SendAllAvailableCommandsLocked( retirements );
                return;
            }
            else if (autoHomingState_ == AutoHomingState.Unhoming)
            {
                // We are in the unhoming phase, so check to see if all the unhome commands have
                // processed and begin the home phase if they have.
                foreach (var axis in axes_.Items)
                {
                    // Faked axes are included, so the home phase starts only after they too read
                    // Unhomed.
                    if (axis.Index >= 0 && axis.State != HomingState.Unhomed)
                        return;
                }

                autoHomingState_ = AutoHomingState.Homing;

                // Remove any unhoming commands from the queue
                RetireCommandsLocked( x => x.CommandType != HomingCommandType.Home, retirements.Satisfied );
            }

            // If the current sequence step is still not fully homed, we should
            // attempt to re-enqueue the home commands before checking the next sequence step.
            foreach (var axis in axes_.Items)
            {
                // Only real axes in the current step that are not yet homed keep the cycle on this
                // step.
                if (axis.Index < 0 || axis.HomingSequence != homingSequence_[homingSequenceIndex_] || axis.State == HomingState.Homed)
                    continue;

                SendAllAvailableCommandsLocked( retirements );
                return;
            }

            IEnumerable<AxisHomingStatus> axesInNextSeq = null;

            // Otherwise, March through the homing sequence until we find
            // an axis that is not fully homed for which we must send a home command.
            while (homingSequenceIndex_ < homingSequence_.Count - 1)
            {
                ++homingSequenceIndex_;

                // The query is lazy and reads homingSequenceIndex_ each time it is evaluated. The
                // break below keeps the index unchanged between this Any() and the one after the
                // loop.
                axesInNextSeq = axes_.Items.Where( x => x.Index >= 0 &&
                    x.HomingSequence == homingSequence_[homingSequenceIndex_] &&
                    x.State != HomingState.Homed );

                if (axesInNextSeq.Any())
                {
                    foreach (var axis in axesInNextSeq)
                    {
                        EnqueueHomeCommand( axis.Index, commandedTimeout_ );
                    }

                    break;
                }
            }

            // Worked example: steps [0, 1, 2] at index 0, with steps 0 and 1 already homed and Z
            // in step 2 unhomed. The loop reaches index 2 and enqueues Z's home; the recursive
            // call finds Z unhomed in the current step and sends it.
            if (autoHomingState_ == AutoHomingState.Homing)
            {
                if (axesInNextSeq == null || !axesInNextSeq.Any())
                {
                    // If we go through the entire rest of the homing sequence
                    // and all axes are homed, then the homing cycle is complete
                    // and we can clear the queue.
                    ResetCommandsLocked( retirements.Satisfied );
                    return;
                }
                else
                {
                    // Otherwise recursively check to see if we need
                    // to send out more home commands after the current update.
                    UpdateHomingSequenceLocked( retirements );
                }
            }
        }

        #endregion // Command Queueing

        /// <summary>
        /// Sends every queued command that is allowed to go now, treating a negative TicketId as
        /// not yet sent. Sent commands stay queued until a response or status event retires them.
        /// </summary>
        private void SendAllAvailableCommandsLocked( CommandRetirements retirements )
        {
            UpdateHomeEnables( Enabled );

            bool didUnhomes = false;
            bool fault = false;

            // Loop through all the queued commands to determine if we are able to send them at this time.
            for (int cmdIdx = 0; cmdIdx < commandList_.Count; ++cmdIdx)
            {
                var cmd = commandList_[cmdIdx];

                // Always switch to manual mode first, then send all other commands
                if (cmd.CommandType == HomingCommandType.ChangeMode && cmd.TicketId < 0)
                {
                    // Returning here means nothing else is sent until the mode change completes
                    // and this method runs again.
                    SendModeChange( cmd );
                    return;
                }

                // If we have an unhome command, keep track of the fact
                // and only send the first ticket.
                if (cmd.CommandType == HomingCommandType.Unhome)
                {
                    didUnhomes = true;
                    // Every unsent Unhome in the list is sent in this pass, not just the first.
                    if (cmd.TicketId < 0)
                    { SendHomeCommand( cmd ); }
                }
                // If we have through all unhome commands without seeing another one, it should be
                // safe to continue sending home commands.
                else if (cmd.CommandType == HomingCommandType.Home)
                {
                    // A Home is held back while any Unhome appears earlier in the sorted list.
                    if (!didUnhomes && cmd.TicketId < 0)
                    { SendHomeCommand( cmd ); }
                }
                else
                {
                    // An already-sent mode change, or any other type, lands here. All queued
                    // commands are aborted after the loop, including any sent earlier in this
                    // pass.
                    fault = true;
                }
            }

            if (fault)
            { ResetCommandsLocked( retirements.Aborted ); }
        }

        #region State control

        /// <summary>
        /// Locks, clears the queue, then reports the aborts after releasing the lock. It is used
        /// for faults, readiness changes and disposal.
        /// </summary>
        private void AbortAndUpdateAll()
        {
            var retirements = new CommandRetirements();

            lock( commandListLock_ )
            {
                ResetCommandsLocked( retirements.Aborted );
            }

            ApplyCommandRetirements( retirements );
        }

        #endregion // State control

        #region Cleanup

        /// <summary>
        /// Besides emptying the queue, this ends any auto cycle and refreshes the CanHome flags.
        /// Callers choose whether the dropped tickets count as aborted or satisfied.
        /// </summary>
        private void ResetCommandsLocked( ISet<int> retiredTickets )
        {
            RetireCommandsLocked( _ => true, retiredTickets );
            homingSequenceIndex_ = 0;
            autoHomingState_ = AutoHomingState.Idle;
            UpdateHomeEnables( Enabled );
        }

        private void RetireCommandsLocked( Func<HomingCommand, bool> predicate, ISet<int> retiredTickets )
        {
            // Walks backward so RemoveAt does not shift commands that are still to be checked.
            for (int cmdIdx = commandList_.Count - 1; cmdIdx >= 0; --cmdIdx)
            {
                var cmd = commandList_[cmdIdx];

                if (predicate.Invoke( cmd ))
                {
                    commandList_.RemoveAt( cmdIdx );

                    // Only sent commands (positive ticket) are reported; unsent ones are dropped
                    // silently.
                    if (cmd.TicketId > 0)
                    { retiredTickets.Add( cmd.TicketId ); }
                }
            }
        }

        /// <summary>
        /// A ticket in both sets is only aborted. For example, Satisfied {5, 7} and Aborted {7}
        /// give SatisfyCommand(5) and then AbortCommand(7).
        /// </summary>
        private void ApplyCommandRetirements( CommandRetirements retirements )
        {
            foreach (var ticketId in retirements.Satisfied.Where( x => !retirements.Aborted.Contains( x ) ))
            { command_.SatisfyCommand( ticketId ); }

            foreach (var ticketId in retirements.Aborted)
            { command_.AbortCommand( ticketId ); }
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// The subscriptions are disposed first so no more events arrive, then outstanding tickets
        /// are aborted. AbortAndUpdateAll touches axes_, so it must run before axes_ is disposed.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                    AbortAndUpdateAll();
                    axes_.Dispose();
                    axisCommandHandlers_.Dispose();
                }

                disposed_ = true;
            }
        }

        #endregion // Cleanup

        #endregion // Command Handling

        #region Data members

        private readonly SourceList<AxisHomingStatus> axes_ = new SourceList<AxisHomingStatus>();
        private readonly SourceList<AxisHomingCommandHandler> axisCommandHandlers_ = new SourceList<AxisHomingCommandHandler>();

        private bool enabled_;
        private AxisPresenceFlags homedAxesMask_;
        private AxisHomingStatus allAxesStatus_;

        #endregion // Data members

        /// <summary>
        /// Ordered only by CommandType, which is the priority Execute sorts by.
        /// </summary>
        private class HomingCommand : BellefenCommand, IComparable<HomingCommand>
        {
            public HomingCommandType CommandType { get; set; }

            public int AxisIndex { get; set; }

            public int TimeoutMs { get; set; }

            public int CompareTo( HomingCommand other )
            {
                return CommandType.CompareTo( other.CommandType );
            }
        }

        /// <summary>
        /// Ticket ids gathered while holding the lock, then passed to ApplyCommandRetirements after
        /// the lock is released. Sets keep each id at most once.
        /// </summary>
        private class CommandRetirements
        {
            public ISet<int> Satisfied { get; } = new HashSet<int>();

            public ISet<int> Aborted { get; } = new HashSet<int>();
        }
    }
}
