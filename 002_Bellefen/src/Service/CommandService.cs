/*
 * Sends numbered commands to a remote controller over one dealer channel and tracks each command
 * that has a callback until a reply, a timeout or an abort retires it. A send method builds a
 * Container, and BuildAndSendCommand assigns a ticket, records a CommandWrapper in activeCommands_
 * and starts a shared 200 ms timeout timer that runs only while commands are pending. Replies come
 * through Command_MessageReceived and are matched first against active commands, then against
 * recently retired ones, and otherwise are reported as unmatched or unexpected. All command lists
 * are guarded by activeCommandLock_, while callbacks and diagnostic events run after that lock is
 * released. Service-list changes, channel timeouts and a periodic tick open, close or reopen the
 * channel and set Ready.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Bellefen.Core;
using Bellefen.ProtocolBuffers;
using System.Reactive.Linq;
using NetMQ;
using Bellefen.Service.Channels;

namespace Bellefen.Service
{
    /// <summary>
    /// Besides sending commands, the class is the diagnostics source for command traffic and the
    /// sideband path for raw serialized containers.
    /// </summary>
    public class CommandService : ServiceBase, ICommandService, ICommandDiagnosticsProvider, ICommandSidebandTransport, IDisposable
    {
        /// <summary>
        /// Raised for each command lifecycle step; when detailed diagnostics are off, only
        /// unmatched and unexpected replies raise it.
        /// </summary>
        public event EventHandler<CommandDiagnosticEventArgs> CommandDiagnosticEvent;
        /// <summary>
        /// Forwarded from the channel's raw message event; subscriber exceptions are swallowed.
        /// </summary>
        public event EventHandler<CommandSidebandMessageEventArgs> SidebandMessageReceived;
        /// <summary>
        /// Forwarded from the channel's StateChanged event with the same state value.
        /// </summary>
        public event EventHandler<ChannelState> ChannelStateChanged;

        #region Private Fields

        /// <summary>
        /// Next ticket to hand out; read and advanced only inside ticketLock_ by NextTicketId.
        /// </summary>
        private int ticketId_ = 1;
        private readonly object ticketLock_ = new object();

        private const string COMMAND_TYPE = "command";
        /// <summary>
        /// Passed to the DealerChannel together with the shared tick stream.
        /// </summary>
        private const int COMMAND_TIMEOUT_INTERVAL = 5;     // Hz
        /// <summary>
        /// Period of the command timeout timer, so a timeout is detected up to 200 ms after it
        /// expires.
        /// </summary>
        private const int COMMAND_TIMEOUT_BASE_INTERVAL = 200; // ms

        /// <summary>
        /// State for one sent command that has a callback: its callback, its timeout, its running
        /// stopwatch and the status arguments passed back to the callback.
        /// </summary>
        internal class CommandWrapper
        {
            public Action<CommandStatusEventArgs> Callback { get; set; }

            // A stop-watch for tracking command elapsed time to detect timeouts
            public Stopwatch Elapsed { get; } = Stopwatch.StartNew();

            // The duration before or after callback is issued the command times out
            public int TimeoutMs { get; }

            /// <summary>
            /// Holds the ticket and is updated in place as replies arrive, so every callback for
            /// this command gets the same object.
            /// </summary>
            public CommandStatusEventArgs Args { get; set; }

            /// <summary>
            /// Empty unless detailed diagnostics were enabled when the command was sent.
            /// </summary>
            public string CommandType { get; }

            /// <summary>
            /// Stopwatch reading taken when the Executed reply arrived; null until then.
            /// </summary>
            public long? ExecutedElapsedMs { get; set; }

            /// <summary>
            /// The stopwatch starts when the wrapper is built, before the message is sent, so
            /// elapsed time includes serialization and queuing.
            /// </summary>
            public CommandWrapper(Action<CommandStatusEventArgs> callback, int msTimeout, int ticketId, string commandType = null)
            {
                Callback = callback;
                TimeoutMs = msTimeout;
                CommandType = commandType ?? string.Empty;

                Args = new CommandStatusEventArgs()
                {
                    TicketId = ticketId
                };
            }
        }

        /// <summary>
        /// Why a command left the active list; kept with the retired entry so late replies can be
        /// reported.
        /// </summary>
        internal enum CommandRetirementKind
        {
            Satisfied,
            Aborted,
            TimedOut
        }

        /// <summary>
        /// A command removed from the active list, kept for a while so replies that arrive after it
        /// was retired are recognised rather than reported as unmatched.
        /// </summary>
        internal class RetiredCommand
        {
            public RetiredCommand(CommandWrapper command, CommandRetirementKind kind, DateTime retiredUtc)
            {
                Command = command;
                Kind = kind;
                RetiredUtc = retiredUtc;
            }

            public CommandWrapper Command { get; }
            public CommandRetirementKind Kind { get; }
            public DateTime RetiredUtc { get; }
        }

        /// <summary>
        /// Retired entries older than this are pruned when another command is retired and dropped
        /// when a reply finds them expired.
        /// </summary>
        private static readonly TimeSpan RetiredCommandLifetime = TimeSpan.FromMinutes(5);
        /// <summary>
        /// When the retired table reaches this size, the oldest entries by RetiredUtc are evicted
        /// before a new one is added.
        /// </summary>
        private const int RETIRED_COMMAND_LIMIT = 1024;

        /// <summary>
        /// Guards activeCommands_, retiredCommands_ and cmdtimersub_; the static reply helpers take
        /// it as a parameter.
        /// </summary>
        private readonly object activeCommandLock_ = new object();
        /// <summary>
        /// Pending commands in send order; an entry is removed on Completed, Error, timeout, abort
        /// or satisfy.
        /// </summary>
        private readonly List<CommandWrapper> activeCommands_ = new List<CommandWrapper>();
        /// <summary>
        /// Keyed by ticket; a new command with a reused ticket removes any stale entry before it
        /// becomes active.
        /// </summary>
        private readonly Dictionary<int, RetiredCommand> retiredCommands_ = new Dictionary<int, RetiredCommand>();

        /// <summary>
        /// Holds the constructor's subscriptions so Dispose can release them together.
        /// </summary>
        private readonly IDisposable cleanup_;
        private readonly DealerChannel cmdChannel_;
        /// <summary>
        /// Live subscription to the timeout timer; null while no command is pending, created on
        /// first send and disposed when the list empties.
        /// </summary>
        private IDisposable cmdtimersub_;
        /// <summary>
        /// A cold interval stream, so each Subscribe starts a fresh 200 ms timer.
        /// </summary>
        private readonly IObservable<long> cmdtimerobs_;
        private readonly BellefenInstance mtinstance_;
        private readonly object commandDiagnosticsLock_ = new object();
        /// <summary>
        /// Tracks whether any detailed diagnostics session is open; Enabled decides whether command
        /// events are built and counted.
        /// </summary>
        private readonly DiagnosticSessionGate commandDiagnostics_ = new DiagnosticSessionGate();
        /// <summary>
        /// Per-kind event counters, changed and read only under commandDiagnosticsLock_ so a
        /// snapshot is consistent.
        /// </summary>
        private long commandQueuedCount_;
        private long commandTransmittedCount_;
        private long commandTransmitFailedCount_;
        private long commandExecutedCount_;
        private long commandCompletedCount_;
        private long commandErrorCount_;
        private long commandTimedOutCount_;
        private long commandAbortedCount_;
        private long unmatchedReplyCount_;
        private long unexpectedReplyCount_;
        private long commandSatisfiedCount_;
        private long retiredReplyCount_;
        /// <summary>
        /// Most recent diagnostic event, returned with the counters in the snapshot.
        /// </summary>
        private CommandDiagnosticEventArgs lastCommandDiagnosticEvent_;

        #endregion Private Fields

        #region Constructors and Destructors

        /// <summary>
        /// Wires the channel's events, the service list and the shared tick stream into this
        /// service; the channel is not opened here but by ServiceList_Changed or the reopen tick
        /// once a descriptor of type "command" is known.
        /// </summary>
        public CommandService(string name, bool required, IObservable<long> timeoutTickStream, NetMQPoller poller, BellefenInstance mtinstance) : base(name, required)
        {
            // Checked first because the service list and reopen logic below depend on this
            // instance.
            mtinstance_ = mtinstance ?? throw new ArgumentNullException(nameof(mtinstance));

            // The tick stream and interval are handed to the channel, which raises TimedOut when
            // its own heartbeat tracking fails.
            cmdChannel_ = new DealerChannel(poller, (int)ChannelIndex.Command, timeoutTickStream, COMMAND_TIMEOUT_INTERVAL, COMMAND_TYPE);
            cmdChannel_.RawMessageReceived += Command_RawMessageReceived;
            cmdChannel_.StateChanged += Command_ChannelStateChanged;
            // Registers the channel's diagnostics with the base class so base diagnostic sessions
            // cover it.
            SetCommunicationChannels(cmdChannel_.Diagnostics);
            // A channel timeout is handled as a lost service: Ready goes false, the channel is
            // reset and pending commands are aborted.
            var errorobs = Observable.FromEventPattern(h => cmdChannel_.TimedOut += h, h => cmdChannel_.TimedOut -= h)
                .Subscribe(_ => LostService());

            // Decoded containers from the channel are routed to the reply matcher.
            var messageobs = Observable.FromEventPattern<Container>(h => cmdChannel_.MessageReceived += h, h => cmdChannel_.MessageReceived -= h)
                .Subscribe(Command_MessageReceived);

            // Connect emits the current descriptors and later changes, so an already known command
            // service opens the channel at once.
            var servicelistobs = mtinstance.Services.Connect().Subscribe(ServiceList_Changed);

            // On each shared tick, a failed or timed out channel is reopened if the service list
            // still has a command descriptor.
            var timeoutobs = timeoutTickStream.Subscribe(_ =>
            {
                if (cmdChannel_ != null)
                {
                    // Connected, Connecting and other states are left alone so an in-progress
                    // connection is not restarted.
                    if ((cmdChannel_.State == ChannelState.Failed) || (cmdChannel_.State == ChannelState.TimedOut))
                    {
                        var cmdDescriptor = mtinstance_.Services.Items.FirstOrDefault(x => x.Type == COMMAND_TYPE);
                        if (cmdDescriptor != null)
                        {
                            // Ready follows the result of Open, so sends are refused until a
                            // reopen succeeds.
                            Ready = cmdChannel_.Open(cmdDescriptor.ResolvedUri);
                        }
                    }
                }
            });

            //
            // Cleanup subscriptions
            //
            var disposable = new System.Reactive.Disposables.CompositeDisposable();
            // The timeout timer subscription is not in this group because it comes and goes with
            // pending commands; Dispose releases it separately.
            disposable.Add(errorobs);
            disposable.Add(messageobs);
            disposable.Add(servicelistobs);
            disposable.Add(timeoutobs);
            // cmdtimerobs_ is only built here; it is subscribed when the first pending command is
            // added.
            cleanup_ = disposable;

            // Set up the command timeout observable stream ready to go when a command waiting for reply gets added to the list
            cmdtimerobs_ = Observable.Interval(TimeSpan.FromMilliseconds(COMMAND_TIMEOUT_BASE_INTERVAL));
        }

        /// <summary>
        /// Passes raw sideband messages on to this service's subscribers.
        /// </summary>
        private void Command_RawMessageReceived(object sender, CommandSidebandMessageEventArgs args)
        {
            // Subscriber exceptions are swallowed so they don't propagate back into the channel's
            // receive path.
            try
            {
                SidebandMessageReceived?.Invoke(this, args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-raises channel state changes with this service as the sender.
        /// </summary>
        private void Command_ChannelStateChanged(object sender, ChannelState state)
        {
            // As with sideband messages, a throwing subscriber is ignored.
            try
            {
                ChannelStateChanged?.Invoke(this, state);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the channel's current state directly; no lock is taken.
        /// </summary>
        public ChannelState ChannelState => cmdChannel_.State;

        /// <summary>
        /// Sends an already serialized container without the Ready check, ticket or tracking used
        /// for commands; the optional callback reports whether transmission succeeded.
        /// </summary>
        public void SendSideband(byte[] serializedContainer, Action<bool> transmitCompleted = null)
        {
            cmdChannel_.SendMessageNonblocking(serializedContainer, transmitCompleted);
        }

        #endregion Constructors and Destructors

        /// <summary>
        /// Opens a base communication session and a command session together and returns one lease
        /// that ends both.
        /// </summary>
        public override IDisposable BeginDetailedDiagnostics()
        {
            IDisposable communicationSession = base.BeginDetailedDiagnostics();
            IDisposable commandSession = commandDiagnostics_.Enter();
            // Disposal releases the sessions in reverse order of acquisition: command session
            // first, then the communication session.
            return new DiagnosticSessionLease(() =>
            {
                commandSession.Dispose();
                communicationSession.Dispose();
            });
        }

        #region Private Properties

        /// <summary>
        /// Hands out ticket ids in sequence under ticketLock_, so concurrent senders never receive
        /// the same id from one step.
        /// </summary>
        private int NextTicketId
        {
            get
            {
                // Placeholder overwritten inside the lock before it is returned.
                int ticket = -1;
                lock (ticketLock_)
                {
                    ticket = ticketId_;
                    // Wraps modulo 65535: with ticketId_ at 65534, this returns 65534 and the next
                    // call returns 0, so ids stay below 65535 and are reused after a full cycle.
                    ticketId_ = (ticketId_ + 1) % UInt16.MaxValue;
                }
                return ticket;
            }
        }

        #endregion Private Properties

        #region Private Methods

        /// <summary>
        /// Runs on every timer tick: retires pending commands whose timeout has passed and stops
        /// the timer when nothing is pending.
        /// </summary>
        private void CommandTimeoutTick()
        {
            // Expired commands are collected here so their callbacks run after the lock is
            // released.
            var timeoutList = new List<CommandWrapper>();

            lock (activeCommandLock_)
            {
                // An empty list on a tick means the last command was retired since the previous
                // tick, so the timer is stopped.
                if (activeCommands_.Count > 0)
                {
                    // Check for command timeouts
                    for (var i = activeCommands_.Count - 1; i >= 0; i--)
                    {
                        // The loop runs backwards so RemoveAt does not shift entries that are
                        // still to be checked.
                        var cmd = activeCommands_[i];
                        // A TimeoutMs of 0 or less means no timeout; for example, with 500 ms the
                        // command is retired on the first tick after 500 ms have passed, usually
                        // within 700 ms of creation.
                        if (cmd.TimeoutMs > 0 && cmd.Elapsed.ElapsedMilliseconds > cmd.TimeoutMs)
                        {
                            cmd.Args.CommandStatus = CommandStatusType.TimedOut;
                            activeCommands_.RemoveAt(i);
                            // The retired record lets a late reply for this ticket be reported as
                            // a retired reply rather than unmatched.
                            TrackRetiredCommandLocked(cmd, CommandRetirementKind.TimedOut, DateTime.UtcNow);
                            timeoutList.Add(cmd);
                        }
                    }
                }
                else
                {
                    // Null-conditional because another path may already have cleared the
                    // subscription.
                    cmdtimersub_?.Dispose();
                    cmdtimersub_ = null;
                }
            }

            // Diagnostics and callbacks run outside activeCommandLock_, so callback code can send
            // or abort commands without waiting on this method.
            foreach (var cmd in timeoutList)
            {
                PublishCommandDiagnostic(CommandDiagnosticEventKind.TimedOut, cmd);
                // Run it's callback to let it know it's done
                cmd.Callback?.Invoke(cmd.Args);
            }
        }

        /// <summary>
        /// Marks a pending command as done on the caller's word: it leaves the active list and is
        /// retired as Satisfied, but its callback is not invoked.
        /// </summary>
        public void SatisfyCommand(int ticketId)
        {
            var command = RetireActiveCommand(ticketId, CommandRetirementKind.Satisfied);
            // Null when the ticket is not pending, for example already completed, timed out or
            // unknown; then nothing is published.
            if (command != null)
            {
                PublishCommandDiagnostic(CommandDiagnosticEventKind.Satisfied, command);
            }
        }

        /// <summary>
        /// Retires one pending command as Aborted and calls its callback with that status; an
        /// unknown ticket does nothing.
        /// </summary>
        public void AbortCommand(int ticketId)
        {
            var command = RetireActiveCommand(ticketId, CommandRetirementKind.Aborted);
            if (command != null)
            {
                // Status is set after the command has left the lock; the callback is called once
                // with Aborted.
                command.Args.CommandStatus = CommandStatusType.Aborted;
                PublishCommandDiagnostic(CommandDiagnosticEventKind.Aborted, command);
                command.Callback?.Invoke(command.Args);
            }
        }

        /// <summary>
        /// Retires every pending command as Aborted, stops the timeout timer and then calls each
        /// callback; nothing is sent to the controller.
        /// </summary>
        public void AbortAllCommands()
        {
            var cancelList = new List<CommandWrapper>();
            lock (activeCommandLock_)
            {
                // Walking backwards gives callbacks in reverse send order, newest first.
                for (int i = activeCommands_.Count - 1; i >= 0; i--)
                {
                    activeCommands_[i].Args.CommandStatus = CommandStatusType.Aborted;
                    TrackRetiredCommandLocked(activeCommands_[i], CommandRetirementKind.Aborted, DateTime.UtcNow);
                    cancelList.Add(activeCommands_[i]);
                }
                // Cleared in one step after all entries are recorded as retired.
                activeCommands_.Clear();

                if (cmdtimersub_ != null)
                {
                    cmdtimersub_.Dispose();
                    cmdtimersub_ = null;
                }
            }

            // Callbacks run after the lock is released, each seeing CommandStatus Aborted.
            foreach (var cmd in cancelList)
            {
                PublishCommandDiagnostic(CommandDiagnosticEventKind.Aborted, cmd);
                // Run it's callback to let it know it's done
                cmd.Callback?.Invoke(cmd.Args);
            }
        }

        /// <summary>
        /// Removes the first pending command with the given ticket, records it as retired with the
        /// given kind and returns it, or null if none matches.
        /// </summary>
        private CommandWrapper RetireActiveCommand(int ticketId, CommandRetirementKind kind)
        {
            CommandWrapper retired = null;
            lock (activeCommandLock_)
            {
                for (int i = 0; i < activeCommands_.Count; i++)
                {
                    if (activeCommands_[i].Args.TicketId == ticketId)
                    {
                        retired = activeCommands_[i];
                        activeCommands_.RemoveAt(i);
                        TrackRetiredCommandLocked(retired, kind, DateTime.UtcNow);
                        break;
                    }
                }

                // The timer is also stopped when no match was found but the list is already empty.
                if (activeCommands_.Count == 0 && cmdtimersub_ != null)
                {
                    cmdtimersub_.Dispose();
                    cmdtimersub_ = null;
                }
            }

            return retired;
        }

        /// <summary>
        /// Must be called with activeCommandLock_ held: prunes expired entries, evicts the oldest
        /// until below the limit and then stores this command under its ticket.
        /// </summary>
        private void TrackRetiredCommandLocked(CommandWrapper command, CommandRetirementKind kind, DateTime nowUtc)
        {
            PruneRetiredCommandsLocked(nowUtc);

            // With 1024 entries, none expired, one entry is evicted so the new one brings the
            // count back to 1024.
            while (retiredCommands_.Count >= RETIRED_COMMAND_LIMIT)
            {
                var oldest = retiredCommands_.OrderBy(x => x.Value.RetiredUtc).First();
                retiredCommands_.Remove(oldest.Key);
            }

            // The indexer replaces any earlier entry for the same ticket, so a reused ticket keeps
            // only its latest retirement.
            retiredCommands_[command.Args.TicketId] = new RetiredCommand(command, kind, nowUtc);
        }

        /// <summary>
        /// Removes retired entries older than RetiredCommandLifetime; the keys are copied to an
        /// array first because a Dictionary cannot be changed while it is enumerated.
        /// </summary>
        private void PruneRetiredCommandsLocked(DateTime nowUtc)
        {
            var expired = retiredCommands_
                .Where(x => nowUtc - x.Value.RetiredUtc > RetiredCommandLifetime)
                .Select(x => x.Key)
                .ToArray();

            foreach (var ticketId in expired)
            {
                retiredCommands_.Remove(ticketId);
            }
        }

        /// <summary>
        /// Common send path for all command methods: returns int.MinValue without sending when not
        /// Ready, sends without tracking when callback is null (also returning int.MinValue), and
        /// otherwise returns the ticket of the tracked command.
        /// </summary>
        private int BuildAndSendCommand(Container container, Action<CommandStatusEventArgs> callback, int msTimeout)
        {
            if (!Ready)
            {
                return int.MinValue;
            }

            // Enabled is read once so the Queued and Transmitted events of this send agree even if
            // a session opens or closes meanwhile.
            var diagnosticsEnabled = commandDiagnostics_.Enabled;
            var commandType = diagnosticsEnabled ? container.Type.ToString() : string.Empty;
            var ticketId = int.MinValue;
            CommandWrapper cmd = null;

            // Only commands with a callback get a ticket and tracking; others go out with the
            // container's Ticket left unset.
            if (callback != null)
            {
                ticketId = NextTicketId;
                // The ticket is written into the container before serialization so replies carry
                // it back as ReplyTicket.
                container.Ticket = ticketId;
                cmd = new CommandWrapper(callback, msTimeout, ticketId, commandType);

                lock (activeCommandLock_)
                {
                    // A ticket reused after the counter wraps must not match the stale retired
                    // entry of an earlier command.
                    retiredCommands_.Remove(ticketId);
                    activeCommands_.Add(cmd);

                    // Create the command timeout observable stream if not running yet
                    if (cmdtimersub_ == null)
                    {
                        // The timer starts with the first pending command and is stopped by the
                        // timeout tick, retirement or abort once the list is empty.
                        cmdtimersub_ = cmdtimerobs_.Subscribe(_ => CommandTimeoutTick());
                    }
                }
            }

            // Serialized after tracking starts, so a very fast reply already finds the command in
            // activeCommands_.
            byte[] buffer = container.ProtoSerialize();
            if (diagnosticsEnabled)
            {
                // For an untracked send, cmd is null and ticketId is int.MinValue, so the event
                // carries no ticket.
                PublishCommandDiagnostic(CommandDiagnosticEventKind.Queued, cmd, null, commandType, ticketId);
                // The transmit callback turns the channel's send result into a Transmitted or
                // TransmitFailed event.
                cmdChannel_.SendMessage(buffer, transmitted =>
                {
                    PublishCommandDiagnostic(
                        transmitted ? CommandDiagnosticEventKind.Transmitted : CommandDiagnosticEventKind.TransmitFailed,
                        cmd,
                        null,
                        commandType,
                        ticketId);
                });
            }
            else
            {
                cmdChannel_.SendMessage(buffer);
            }

            // The caller can pass this ticket to AbortCommand or SatisfyCommand.
            return ticketId;
        }

        #endregion Private Methods

        #region Public Commands

        /// <summary>
        /// Sets one axis's maximum acceleration; axisIndex is cast to UInt32, so a negative index
        /// wraps to a large unsigned value.
        /// </summary>
        public int SendAxisSetMaxAcceleration(int axisIndex, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var emcAxisMaxAcclParams = new EmcCommandParameters()
            {
                Index = (UInt32)axisIndex,
                Value = value
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisSetMaxAcceleration,
                InterpName = interpreter,
                EmcCommandParams = emcAxisMaxAcclParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Same message shape as the acceleration command, with the value sent as the axis's
        /// maximum velocity.
        /// </summary>
        public int SendAxisSetMaxVelocity(int axisIndex, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var emcAxisMaxVelParams = new EmcCommandParameters()
            {
                Index = (UInt32)axisIndex,
                Value = value
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisSetMaxVelocity,
                InterpName = interpreter,
                EmcCommandParams = emcAxisMaxVelParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Aborts every locally pending command before sending the task abort, so their callbacks
        /// report Aborted even if the abort itself is not sent.
        /// </summary>
        public int SendTaskAbort(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskAbort,
                InterpName = interpreter
            };
            // Runs even when BuildAndSendCommand then returns int.MinValue because the service is
            // not Ready.
            AbortAllCommands();
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Starts the loaded program, passing lineNumber as the start line.
        /// </summary>
        public int SendEmcTaskPlanRun(int lineNumber, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var emcRunProgramParams = new EmcCommandParameters()
            {
                LineNumber = lineNumber
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanRun,
                InterpName = interpreter,
                EmcCommandParams = emcRunProgramParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Parameterless plan commands like this one send only the type and interpreter name.
        /// </summary>
        public int SendEmcTaskPlanPause(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanPause,
                InterpName = interpreter
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcTaskPlanStep(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanStep,
                InterpName = interpreter
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcTaskPlanResume(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanResume,
                InterpName = interpreter
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcTaskPlanSynch(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanSynch,
                InterpName = interpreter
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Sends a single command string to be executed by the named interpreter.
        /// </summary>
        public int SendEmcTaskPlanExecute(string cmd, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var emcRunProgramParams = new EmcCommandParameters()
            {
                Command = cmd,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanExecute,
                InterpName = interpreter,
                EmcCommandParams = emcRunProgramParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Opens the program file at filepath; the path is sent as given.
        /// </summary>
        public int SendEmcTaskPlanOpen(string filepath, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var emcRunProgramParams = new EmcCommandParameters()
            {
                Path = filepath,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanOpen,
                InterpName = interpreter,
                EmcCommandParams = emcRunProgramParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcTaskPlanInit(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanInit,
                InterpName = interpreter
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Unlike the plan commands above, the block delete and optional stop setters set no
        /// interpreter name.
        /// </summary>
        public int SendEmcTaskPlanSetBlockDelete(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetProgramFlagsParams = new EmcCommandParameters()
            {
                Enable = enable
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanSetBlockDelete,
                EmcCommandParams = emcSetProgramFlagsParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcTaskPlanSetOptionalStopEnable(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetProgramFlagsParams = new EmcCommandParameters()
            {
                Enable = enable
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskPlanSetOptionalStopEnable,
                EmcCommandParams = emcSetProgramFlagsParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// The local TaskMode is converted to the protocol enum by MapToPbEnum.
        /// </summary>
        public int SendEmcTaskSetMode(TaskMode mode, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var emcSetTaskModeParams = new EmcCommandParameters()
            {
                TaskMode = mode.MapToPbEnum(),
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskSetMode,
                InterpName = interpreter,
                EmcCommandParams = emcSetTaskModeParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Same pattern as SendEmcTaskSetMode, mapping a TaskState into the parameters.
        /// </summary>
        public int SendEmcTaskSetState(TaskState state, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = "execute")
        {
            var emcSetTaskStateParams = new EmcCommandParameters()
            {
                TaskState = state.MapToPbEnum(),
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTaskSetState,
                InterpName = interpreter,
                EmcCommandParams = emcSetTaskStateParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// debugLevel is cast to UInt32, so negative levels wrap to large values.
        /// </summary>
        public int SendEmcSetDebug(int debugLevel, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetDebugParams = new EmcCommandParameters()
            {
                DebugLevel = (UInt32)debugLevel,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcSetDebug,
                EmcCommandParams = emcSetDebugParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Homes one axis, identified only by its index.
        /// </summary>
        public int SendEmcAxisHome(int axisIndex, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcAxisHomeParams = new EmcCommandParameters()
            {
                Index = (UInt32)axisIndex,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisHome,
                EmcCommandParams = emcAxisHomeParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcAxisUnHome(int axisIndex, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcAxisUnHomeParams = new EmcCommandParameters()
            {
                Index = (UInt32)axisIndex,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisUnhome,
                EmcCommandParams = emcAxisUnHomeParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Carries no parameters; only the message type is sent.
        /// </summary>
        public int SendEmcAxisOverrideLimits(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisOverrideLimits,
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// The flag chooses between two message types instead of carrying an Enable parameter.
        /// </summary>
        public int SendEmcSetCoolantFlood(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var container = new Container
            {
                Type = enable ? ContainerType.MsgEmcCoolantFloodOn : ContainerType.MsgEmcCoolantFloodOff,
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcSetCoolantMist(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var container = new Container
            {
                Type = enable ? ContainerType.MsgEmcCoolantMistOn : ContainerType.MsgEmcCoolantMistOff,
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// With enable true the speed is sent as Velocity; with enable false a plain SpindleOff is
        /// sent and speed is ignored.
        /// </summary>
        public int SendEmcSpindleOn(bool enable, double speed, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            Container container;
            if (enable)
            {
                var emcSpindleOnParams = new EmcCommandParameters()
                {
                    Velocity = speed,
                };

                container = new Container
                {
                    Type = ContainerType.MsgEmcSpindleOn,
                    EmcCommandParams = emcSpindleOnParams
                };
            }
            else
            {
                container = new Container
                {
                    Type = ContainerType.MsgEmcSpindleOff,
                };
            }

            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Engage or release is chosen by message type, like the coolant commands.
        /// </summary>
        public int SendEmcSetSpindleBrake(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var container = new Container
            {
                Type = enable ? ContainerType.MsgEmcSpindleBrakeEngage : ContainerType.MsgEmcSpindleBrakeRelease,
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcTrajSetSpindleOverrideEnable(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetEnableParams = new EmcCommandParameters()
            {
                Enable = enable,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTrajSetSpindleOverrideEnable,
                EmcCommandParams = emcSetEnableParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Sends the spindle override as a scale factor; no range check is made here.
        /// </summary>
        public int SendEmcTrajSetSpindleOverride(double scale, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetScaleParams = new EmcCommandParameters()
            {
                Scale = scale,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTrajSetSpindleScale,
                EmcCommandParams = emcSetScaleParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Turns adaptive feed on or off through the Enable parameter.
        /// </summary>
        public int SendEmcSetAdaptiveFeed(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetEnableParams = new EmcCommandParameters()
            {
                Enable = enable,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcMotionAdaptive,
                EmcCommandParams = emcSetEnableParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Feed override scale; the enable switch for it is the separate
        /// SendEmcTrajSetFeedOverrideEnabled.
        /// </summary>
        public int SendEmcTrajSetFeedOverride(double scale, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetScaleParams = new EmcCommandParameters()
            {
                Scale = scale,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTrajSetScale,
                EmcCommandParams = emcSetScaleParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcTrajSetFeedholdEnabled(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetEnableParams = new EmcCommandParameters()
            {
                Enable = enable,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTrajSetFhEnable,
                EmcCommandParams = emcSetEnableParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcTrajSetFeedOverrideEnabled(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetEnableParams = new EmcCommandParameters()
            {
                Enable = enable,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTrajSetFoEnable,
                EmcCommandParams = emcSetEnableParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Rapid override scale, sent with the same Scale parameter as the feed and spindle
        /// overrides.
        /// </summary>
        public int SendEmcSetRapidOverride(double scale, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetScaleParams = new EmcCommandParameters()
            {
                Scale = scale,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTrajSetRapidScale,
                EmcCommandParams = emcSetScaleParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Upper soft limit for one axis; the lower limit uses the sibling message with the same
        /// parameters.
        /// </summary>
        public int SendEmcAxisMaxPositionLimit(int axisIndex, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetAxisMaxPositionParams = new EmcCommandParameters()
            {
                Index = (UInt32)axisIndex,
                Value = value,
            };
         
            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisSetMaxPosLimit,
                EmcCommandParams = emcSetAxisMaxPositionParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        public int SendEmcAxisMinPositionLimit(int axisIndex, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetAxisMinPositionParams = new EmcCommandParameters()
            {
                Index = (UInt32)axisIndex,
                Value = value,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisSetMinPosLimit,
                EmcCommandParams = emcSetAxisMinPositionParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Continuous jog on one axis at the given velocity; a distance is added only in the
        /// incremental version.
        /// </summary>
        public int SendEmcAxisJog(int axisIndex, double velocity, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcSetAxisJogParams = new EmcCommandParameters()
            {
                Index = (UInt32)axisIndex,
                Velocity = velocity,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisJog,
                EmcCommandParams = emcSetAxisJogParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Incremental jog: moves the axis by distance at velocity.
        /// </summary>
        public int SendEmcAxisIncrJog(int axisIndex, double velocity, double distance, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcIncrJogParams = new EmcCommandParameters()
            {
                Index = (UInt32)axisIndex,
                Velocity = velocity,
                Distance = distance,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisIncrJog,
                EmcCommandParams = emcIncrJogParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Stops motion on one axis; unlike SendTaskAbort it does not abort locally pending
        /// commands.
        /// </summary>
        public int SendEmcAxisAbort(int axisIndex, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcAbortParams = new EmcCommandParameters()
            {
                Index = (UInt32)axisIndex,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcAxisAbort,
                EmcCommandParams = emcAbortParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }
        /// <summary>
        /// Asks the controller to reload its tool table; no table data is sent.
        /// </summary>
        public int SendLoadToolTable(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var container = new Container
            {
                Type = ContainerType.MsgEmcToolLoadToolTable,
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Sends the whole tool table in one message; each tool gets an index from 0 upward in
        /// enumeration order, so the order of tableData decides the indexes.
        /// </summary>
        public int SendUpdateToolTable(IEnumerable<Core.ToolData> tableData, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcUpdateToolTableParams = new EmcCommandParameters();
            int index = 0;
            foreach (var t in tableData)
            {
                emcUpdateToolTableParams.ToolTables.Add(t.GetPbTool(index++));
            }

            var container = new Container
            {
                Type = ContainerType.MsgEmcToolSetToolTable,
                EmcCommandParams = emcUpdateToolTableParams
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Trajectory-wide maximum velocity, distinct from the per-axis setter.
        /// </summary>
        public int SendEmcTrajSetMaxVelocity(double velocity, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcMaxVel = new EmcCommandParameters()
            {
                Velocity = velocity,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTrajSetMaxVelocity,
                EmcCommandParams = emcMaxVel
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// The local TrajectoryMode is converted by MapToPbEnum, as for task mode and state.
        /// </summary>
        public int SendEmcTrajSetMode(TrajectoryMode mode, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcMode = new EmcCommandParameters()
            {
                TrajMode = mode.MapToPbEnum(),
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcTrajSetMode,
                EmcCommandParams = emcMode
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Sets one analog output; index is cast to UInt32.
        /// </summary>
        public int SendEmcSetAnalogOutput(int index, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcValue = new EmcCommandParameters()
            {
                Index = (UInt32)index,
                Value = value,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcIoSetAnalogOutput,
                EmcCommandParams = emcValue
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// A digital output's value travels in the Enable field.
        /// </summary>
        public int SendEmcSetDigitalOutput(int index, bool value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0)
        {
            var emcValue = new EmcCommandParameters()
            {
                Index = (UInt32)index,
                Enable = value,
            };

            var container = new Container
            {
                Type = ContainerType.MsgEmcIoSetDigitalOutput,
                EmcCommandParams = emcValue
            };
            return BuildAndSendCommand(container, callback, msTimeout);
        }

        /// <summary>
        /// Sent directly on the channel: no Ready check, no ticket, no tracking and no diagnostics,
        /// and no result is returned.
        /// </summary>
        public void SendShutdown()
        {
            var container = new Container
            {
                Type = ContainerType.MsgShutdown,
            };
            cmdChannel_.SendMessage(container.ProtoSerialize());
        }

        #endregion Public Commands

        #region Event Handlers

        /// <summary>
        /// Handles every decoded container, matching replies by ReplyTicket to a pending command,
        /// then to a retired one, and otherwise reporting them as unmatched or unexpected.
        /// </summary>
        private void Command_MessageReceived(System.Reactive.EventPattern<Container> eh)
        {
            Container msg = eh.EventArgs;

            // Only messages with a reply ticket greater than zero are handled; any other message
            // is ignored here.
            if (msg.ShouldSerializeReplyTicket() && msg.ReplyTicket > 0)
            {
                // The matcher takes the list and lock explicitly so it can also be called without
                // a service instance.
                var completedCommand = ApplyCommandReply(activeCommands_, activeCommandLock_, msg);
                if (completedCommand != null)
                {
                    // An Executed reply publishes Executed and calls the callback while the
                    // command stays pending, so a callback is normally called twice: once for
                    // Executed, then for Completed or Error.
                    PublishCommandDiagnostic(MapReplyKind(msg.Type), completedCommand, msg.Type.ToString());
                    completedCommand.Callback?.Invoke(completedCommand.Args);
                }
                else
                {
                    // For example, a Completed reply for ticket 7 after SatisfyCommand(7) misses
                    // the active list, finds the retired entry within five minutes, removes it and
                    // reports RetiredReply.
                    var retired = ApplyRetiredCommandReply(retiredCommands_, activeCommandLock_, msg, DateTime.UtcNow, RetiredCommandLifetime);
                    if (retired != null)
                    {
                        PublishCommandDiagnostic(CommandDiagnosticEventKind.RetiredReply, retired.Command, msg.Type.ToString());
                    }
                    else
                    {
                        // Known reply types without a match are Unmatched; any other reply type is
                        // Unexpected.
                        var kind = MapReplyKind(msg.Type) == CommandDiagnosticEventKind.UnexpectedReply
                            ? CommandDiagnosticEventKind.UnexpectedReply
                            : CommandDiagnosticEventKind.UnmatchedReply;
                        // The reply ticket is passed so the event shows which ticket went
                        // unmatched.
                        PublishCommandDiagnostic(kind, null, msg.Type.ToString(), null, ticketId: int.MinValue, replyTicket: msg.ReplyTicket);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a reply in the retired table under the given lock: Completed and Error consume
        /// the entry, Executed returns it but keeps it for the final reply, and any other type
        /// returns null.
        /// </summary>
        internal static RetiredCommand ApplyRetiredCommandReply(Dictionary<int, RetiredCommand> retiredCommands, object commandLock, Container msg, DateTime nowUtc, TimeSpan lifetime)
        {
            lock (commandLock)
            {
                if (!retiredCommands.TryGetValue(msg.ReplyTicket, out RetiredCommand retired))
                {
                    return null;
                }

                // Expired entries are removed here as well as by pruning, so a late reply never
                // matches an entry older than lifetime.
                if (nowUtc - retired.RetiredUtc > lifetime)
                {
                    retiredCommands.Remove(msg.ReplyTicket);
                    return null;
                }

                if (msg.Type == ContainerType.MsgCmdCompleted || msg.Type == ContainerType.MsgError)
                {
                    retiredCommands.Remove(msg.ReplyTicket);
                    return retired;
                }

                // Keeping the entry on Executed lets the Completed or Error that follows still be
                // recognised.
                return msg.Type == ContainerType.MsgCmdExecuted ? retired : null;
            }
        }

        /// <summary>
        /// Finds the pending command whose ticket equals the reply ticket and applies the reply
        /// under the given lock; returns the command or null when no ticket matches.
        /// </summary>
        internal static CommandWrapper ApplyCommandReply(List<CommandWrapper> activeCommands, object commandLock, Container msg)
        {
            lock (commandLock)
            {
                for (int i = 0; i < activeCommands.Count; i++)
                {
                    var cmd = activeCommands[i];
                    if (cmd.Args.TicketId == msg.ReplyTicket)
                    {
                        // Executed keeps the command pending so its timeout still applies until
                        // Completed or Error arrives.
                        if (msg.Type == ContainerType.MsgCmdExecuted)
                        {
                            cmd.Args.CommandStatus = CommandStatusType.Executed;
                            // Elapsed time at Executed, reported in later diagnostics of this
                            // command.
                            cmd.ExecutedElapsedMs = cmd.Elapsed.ElapsedMilliseconds;
                            // Don't remove this command descriptor as we will get another reply about it
                        }
                        else if (msg.Type == ContainerType.MsgCmdCompleted)
                        {                            
                            cmd.Args.CommandStatus = CommandStatusType.Completed;
                            activeCommands.RemoveAt(i);
                        }
                        else if (msg.Type == ContainerType.MsgError)
                        {
                            cmd.Args.CommandStatus = CommandStatusType.Error;
                            // Only the first note becomes the message; without notes, Message is
                            // left as it was.
                            if (msg.Notes != null && msg.Notes.Count > 0)
                            {
                                cmd.Args.Message = msg.Notes[0];
                            }
                            activeCommands.RemoveAt(i);
                         }
                        // Any other reply type with a matching ticket leaves the command pending
                        // and unchanged but is still returned.
                        return cmd;
                    }
                }
                return null;
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// Maps Executed, Completed and Error replies to their diagnostic kinds; every other type
        /// maps to UnexpectedReply.
        /// </summary>
        private static CommandDiagnosticEventKind MapReplyKind(ContainerType replyType)
        {
            if (replyType == ContainerType.MsgCmdExecuted)
            {
                return CommandDiagnosticEventKind.Executed;
            }

            if (replyType == ContainerType.MsgCmdCompleted)
            {
                return CommandDiagnosticEventKind.Completed;
            }

            if (replyType == ContainerType.MsgError)
            {
                return CommandDiagnosticEventKind.Error;
            }

            return CommandDiagnosticEventKind.UnexpectedReply;
        }

        /// <summary>
        /// Builds one diagnostic event, counts it by kind, stores it as the last event and raises
        /// CommandDiagnosticEvent.
        /// </summary>
        private void PublishCommandDiagnostic(
            CommandDiagnosticEventKind kind,
            CommandWrapper command,
            string replyType = null,
            string commandType = null,
            int ticketId = int.MinValue,
            int replyTicket = int.MinValue)
        {
            // When no diagnostics session is open, only unmatched and unexpected replies are
            // counted and raised; all other kinds return here.
            if (!commandDiagnostics_.Enabled)
            {
                if (kind != CommandDiagnosticEventKind.UnmatchedReply && kind != CommandDiagnosticEventKind.UnexpectedReply)
                {
                    return;
                }
            }

            // Ticket falls back from the command's ticket to replyTicket when set, and otherwise
            // to ticketId; elapsed time is -1 without a command.
            var args = new CommandDiagnosticEventArgs(
                DateTime.UtcNow,
                kind,
                command?.Args.TicketId ?? (replyTicket != int.MinValue ? replyTicket : ticketId),
                command?.CommandType ?? commandType,
                replyType,
                command?.Elapsed.ElapsedMilliseconds ?? -1L,
                command?.ExecutedElapsedMs,
                command?.TimeoutMs ?? 0,
                GetActiveCommandCount());

            // Counters and the last event change together so a snapshot never sees one without the
            // other.
            lock (commandDiagnosticsLock_)
            {
                switch (kind)
                {
                    case CommandDiagnosticEventKind.Queued: commandQueuedCount_++; break;
                    case CommandDiagnosticEventKind.Transmitted: commandTransmittedCount_++; break;
                    case CommandDiagnosticEventKind.TransmitFailed: commandTransmitFailedCount_++; break;
                    case CommandDiagnosticEventKind.Executed: commandExecutedCount_++; break;
                    case CommandDiagnosticEventKind.Completed: commandCompletedCount_++; break;
                    case CommandDiagnosticEventKind.Error: commandErrorCount_++; break;
                    case CommandDiagnosticEventKind.TimedOut: commandTimedOutCount_++; break;
                    case CommandDiagnosticEventKind.Aborted: commandAbortedCount_++; break;
                    case CommandDiagnosticEventKind.UnmatchedReply: unmatchedReplyCount_++; break;
                    case CommandDiagnosticEventKind.UnexpectedReply: unexpectedReplyCount_++; break;
                    case CommandDiagnosticEventKind.Satisfied: commandSatisfiedCount_++; break;
                    case CommandDiagnosticEventKind.RetiredReply: retiredReplyCount_++; break;
                }

                lastCommandDiagnosticEvent_ = args;
            }

            // The event is raised outside the lock; handler exceptions are swallowed.
            try
            {
                CommandDiagnosticEvent?.Invoke(this, args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the pending count under the list's lock.
        /// </summary>
        private int GetActiveCommandCount()
        {
            lock (activeCommandLock_)
            {
                return activeCommands_.Count;
            }
        }

        /// <summary>
        /// Copies every counter and the last event under the same lock that updates them, giving a
        /// consistent view.
        /// </summary>
        public CommandDiagnosticSnapshot GetCommandDiagnosticSnapshot()
        {
            lock (commandDiagnosticsLock_)
            {
                return new CommandDiagnosticSnapshot(
                    commandQueuedCount_,
                    commandTransmittedCount_,
                    commandTransmitFailedCount_,
                    commandExecutedCount_,
                    commandCompletedCount_,
                    commandErrorCount_,
                    commandTimedOutCount_,
                    commandAbortedCount_,
                    unmatchedReplyCount_,
                    unexpectedReplyCount_,
                    commandSatisfiedCount_,
                    retiredReplyCount_,
                    lastCommandDiagnosticEvent_);
            }
        }

        /// <summary>
        /// Reacts to service descriptor changes: removal of the command service is handled as a
        /// lost service, and any other change to it opens the channel unless it is already
        /// connected or connecting.
        /// </summary>
        private void ServiceList_Changed(DynamicData.IChangeSet<ServiceDescriptor, string> changeset)
        {
            foreach (var change in changeset)
            {
                // Only descriptors of type "command" matter; other service types are ignored.
                if (change.Reason == DynamicData.ChangeReason.Remove)
                {
                    if (change.Current.Type == COMMAND_TYPE)
                    {
                        LostService();
                    }
                }
                else
                {
                    if (change.Current.Type == COMMAND_TYPE)
                    {
                        // Prevents a repeated add or update from restarting a live or in-progress
                        // connection.
                        if (!((cmdChannel_.State == ChannelState.Connected) || (cmdChannel_.State == ChannelState.Connecting)))
                        {
                            Ready = cmdChannel_.Open(change.Current.ResolvedUri);
                        }
                    }
                }
            }
        }


        #region Channel Heartbeat TimeoutTick

        /// <summary>
        /// Handles loss of the command service; Ready goes false first so new sends are refused
        /// while the channel closes and pending commands are aborted.
        /// </summary>
        private void LostService()
        {
            Ready = false;
            // fullReset is passed so the next Open starts from a reset channel.
            cmdChannel_.Close(fullReset: true);
            // Pending callbacks get Aborted because no reply can arrive over the closed channel.
            AbortAllCommands();
        }

        #endregion Channel Heartbeat TimeoutTick

        #region IDisposable

        /// <summary>
        /// Detaches the forwarded channel events, stops the timeout timer and releases the
        /// constructor's subscriptions.
        /// </summary>
        public void Dispose()
        {
            cmdChannel_.RawMessageReceived -= Command_RawMessageReceived;
            cmdChannel_.StateChanged -= Command_ChannelStateChanged;
            // Done outside activeCommandLock_, unlike the other places that clear cmdtimersub_.
            if (cmdtimersub_ != null)
            {
                cmdtimersub_.Dispose();
                cmdtimersub_ = null;
            }
            cleanup_.Dispose();
        }

        #endregion IDisposable
    }
}
