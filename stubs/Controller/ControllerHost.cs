// Stand-in for the Machinekit controller host that Mint reaches through Bellefen's services. It
// serves, on 127.0.0.1 only, the channels of Mint's --bellefen-shim mode: status (motion, config,
// io, task, interp), command, launcher, launchercmd, the error/text/display messages, halrcomp and
// halrcmd, with heartbeats, and answers DNS-SD queries for them on the loopback interface. The
// machine behind it is a plain one (PlainMachine). Usable in-process: new ControllerHost(options),
// Start(), Stop().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Bellefen.ProtocolBuffers;
using NetMQ;
using NetMQ.Sockets;
using ProtoBuf;

namespace Solsarel.Stubs.Controller
{
    public sealed class ControllerHost : IDisposable
    {
        private const int CycleMs = 50;
        private const int HeartbeatMs = 500;
        private static readonly string[] StatusTopics = { "motion", "config", "io", "task", "interp" };
        private static readonly string[] MessageTopics = { "error", "text", "display" };
        private const string LauncherTopic = "launcher";

        private readonly ControllerOptions options_;
        private readonly PlainMachine machine_;
        private readonly Dictionary<string, byte[]> lastStatus_ = new Dictionary<string, byte[]>();
        private readonly HashSet<string> statusSubscribed_ = new HashSet<string>();
        private readonly HashSet<string> halSubscribed_ = new HashSet<string>();
        private readonly Dictionary<string, List<Pin>> halComponents_ = new Dictionary<string, List<Pin>>();
        private readonly Dictionary<uint, string> halHandles_ = new Dictionary<uint, string>();
        private readonly List<Launcher> launchers_ = new List<Launcher>();
        private uint nextHandle_ = 1;
        private bool launcherSubscribed_;

        private NetMQPoller poller_;
        private XPublisherSocket status_;
        private PublisherSocket message_;
        private XPublisherSocket launcher_;
        private XPublisherSocket halComponent_;
        private RouterSocket command_;
        private RouterSocket launcherCommand_;
        private RouterSocket halCommand_;
        private DnsSdResponder dns_;

        public ControllerHost(ControllerOptions options)
        {
            options_ = options ?? throw new ArgumentNullException(nameof(options));
            machine_ = new PlainMachine(options.Axes, options.ProgramDirectory);
            launchers_.Add(new Launcher
            {
                Index = 0,
                Name = "Plain machine",
                Description = "Controller stand-in machine",
                Info = new LauncherInfo { Type = "plasma", Manufacturer = "stand-in", Model = "plain", Variant = "sim" },
                Priority = 0,
                Command = "run",
                Workdir = ".",
                Shell = false,
                Running = false,
                Terminating = false,
                Returncode = 0,
            });
        }

        /// <summary>
        /// The ports bound, which differ from the options' where those asked for 0 (a free port).
        /// </summary>
        public int StatusPort { get; private set; }
        public int CommandPort { get; private set; }
        public int LauncherPort { get; private set; }
        public int LauncherCommandPort { get; private set; }
        public int MessagePort { get; private set; }
        public int HalComponentPort { get; private set; }
        public int HalCommandPort { get; private set; }
        public int DnsPort { get; private set; }

        public void Start()
        {
            if (poller_ != null)
                return;
            poller_ = new NetMQPoller();

            status_ = new XPublisherSocket();
            status_.Options.XPubVerbose = true;
            StatusPort = Bind(status_, options_.StatusPort);
            status_.ReceiveReady += (s, e) => Subscription(e.Socket, StatusSubscribed, statusSubscribed_);

            message_ = new PublisherSocket();
            MessagePort = Bind(message_, options_.MessagePort);

            launcher_ = new XPublisherSocket();
            launcher_.Options.XPubVerbose = true;
            LauncherPort = Bind(launcher_, options_.LauncherPort);
            launcher_.ReceiveReady += (s, e) => Subscription(e.Socket, LauncherSubscribed, null);

            // Manual: a subscriber gets nothing on a component's topic until its subscription is
            // taken here, right before the component's full update is sent, so no incremental
            // update can reach it ahead of the full one.
            halComponent_ = new XPublisherSocket();
            halComponent_.Options.ManualPublisher = true;
            HalComponentPort = Bind(halComponent_, options_.HalComponentPort);
            halComponent_.ReceiveReady += (s, e) => Subscription(e.Socket, HalSubscribed, halSubscribed_, halComponent_);

            command_ = new RouterSocket();
            CommandPort = Bind(command_, options_.CommandPort);
            command_.ReceiveReady += (s, e) => Request(e.Socket, Command);

            launcherCommand_ = new RouterSocket();
            LauncherCommandPort = Bind(launcherCommand_, options_.LauncherCommandPort);
            launcherCommand_.ReceiveReady += (s, e) => Request(e.Socket, LauncherCommand);

            halCommand_ = new RouterSocket();
            HalCommandPort = Bind(halCommand_, options_.HalCommandPort);
            halCommand_.ReceiveReady += (s, e) => Request(e.Socket, HalCommand);

            var cycle = new NetMQTimer(CycleMs);
            cycle.Elapsed += (s, e) =>
            {
                machine_.Cycle(CycleMs / 1000.0);
                PublishStatus();
            };
            var heartbeat = new NetMQTimer(HeartbeatMs);
            heartbeat.Elapsed += (s, e) => Heartbeat();

            poller_.Add(status_);
            poller_.Add(message_);
            poller_.Add(launcher_);
            poller_.Add(halComponent_);
            poller_.Add(command_);
            poller_.Add(launcherCommand_);
            poller_.Add(halCommand_);
            poller_.Add(cycle);
            poller_.Add(heartbeat);
            poller_.RunAsync();

            if (options_.DnsPort >= 0)
            {
                dns_ = new DnsSdResponder(options_.DnsPort, options_.Hostname, options_.Uuid, new Dictionary<string, int>
                {
                    ["status"] = StatusPort,
                    ["command"] = CommandPort,
                    ["launcher"] = LauncherPort,
                    ["launchercmd"] = LauncherCommandPort,
                    ["error"] = MessagePort,
                    ["halrcomp"] = HalComponentPort,
                    ["halrcmd"] = HalCommandPort,
                });
                DnsPort = dns_.Port;
                dns_.Start();
            }
        }

        public void Stop()
        {
            if (poller_ == null)
                return;
            dns_?.Dispose();
            dns_ = null;
            poller_.Stop();
            foreach (var socket in new NetMQSocket[] { status_, message_, launcher_, halComponent_, command_, launcherCommand_, halCommand_ })
                socket.Dispose();
            poller_.Dispose();
            poller_ = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private static int Bind(NetMQSocket socket, int port)
        {
            socket.Options.Linger = TimeSpan.Zero;
            if (port == 0)
                return socket.BindRandomPort("tcp://127.0.0.1");
            socket.Bind($"tcp://127.0.0.1:{port}");
            return port;
        }

        #region Plumbing

        private static byte[] Serialize(Container container)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, container);
                return stream.ToArray();
            }
        }

        private static void Publish(NetMQSocket socket, string topic, Container container)
        {
            socket.SendMoreFrame(topic).SendFrame(Serialize(container));
        }

        /// <summary>
        /// An XPUB socket hands up one frame per (un)subscription: 1 or 0, then the topic. A
        /// manual XPUB socket (manual) takes the (un)subscription only when told, here.
        /// </summary>
        private static void Subscription(NetMQSocket socket, Action<string> subscribed, HashSet<string> topics,
            XPublisherSocket manual = null)
        {
            var frame = socket.ReceiveFrameBytes();
            if (frame.Length == 0)
                return;
            var topic = Encoding.UTF8.GetString(frame, 1, frame.Length - 1);
            if (frame[0] == 0)
            {
                manual?.Unsubscribe(topic);
                topics?.Remove(topic);
                return;
            }
            manual?.Subscribe(topic);
            topics?.Add(topic);
            subscribed(topic);
        }

        /// <summary>
        /// A ROUTER socket hands up the client's identity frames and then the container; pings are
        /// acknowledged here, everything else goes to the handler with a reply action.
        /// </summary>
        private static void Request(NetMQSocket socket, Action<Container, Action<Container>> handler)
        {
            var frames = socket.ReceiveMultipartBytes();
            if (frames.Count < 2)
                return;
            Container request;
            try
            {
                request = Serializer.Deserialize<Container>(new MemoryStream(frames[frames.Count - 1]));
            }
            catch (Exception)
            {
                return;
            }
            Action<Container> reply = container =>
            {
                for (int i = 0; i < frames.Count - 1; i++)
                    socket.SendMoreFrame(frames[i]);
                socket.SendFrame(Serialize(container));
            };
            if (request.Type == ContainerType.MtPing)
            {
                reply(new Container { Type = ContainerType.MtPingAcknowledge });
                return;
            }
            handler(request, reply);
        }

        private void Heartbeat()
        {
            var ping = new Container { Type = ContainerType.MtPing };
            foreach (var topic in statusSubscribed_)
                Publish(status_, topic, ping);
            foreach (var topic in MessageTopics)
                Publish(message_, topic, ping);
            if (launcherSubscribed_)
                Publish(launcher_, LauncherTopic, ping);
            foreach (var topic in halSubscribed_)
                Publish(halComponent_, topic, ping);
        }

        private void PublishError(string text)
        {
            Publish(message_, "error", new Container { Type = ContainerType.MtNmlError, Notes = { text } });
        }

        #endregion

        #region Status and commands

        private void StatusSubscribed(string topic)
        {
            if (!StatusTopics.Contains(topic))
                return;
            var update = BuildStatus(topic);
            lastStatus_[topic] = Serialize(update);
            update.Type = ContainerType.MtEmcstatFullUpdate;
            Publish(status_, topic, update);
        }

        /// <summary>
        /// Sends each subscribed topic whose content changed since it was last sent.
        /// </summary>
        private void PublishStatus()
        {
            if (machine_.ProgramError != null)
            {
                PublishError(machine_.ProgramError);
                machine_.ProgramError = null;
            }
            foreach (var topic in statusSubscribed_.Where(StatusTopics.Contains))
            {
                var update = BuildStatus(topic);
                var bytes = Serialize(update);
                if (lastStatus_.TryGetValue(topic, out var last) && last.AsSpan().SequenceEqual(bytes))
                    continue;
                lastStatus_[topic] = bytes;
                Publish(status_, topic, update);
            }
        }

        private void Command(Container request, Action<Container> reply)
        {
            var refusal = machine_.Execute(request);
            PublishStatus();
            bool ticketed = request.ShouldSerializeTicket();
            if (refusal != null)
            {
                PublishError(refusal);
                if (ticketed)
                    reply(new Container { Type = ContainerType.MsgError, ReplyTicket = request.Ticket, Notes = { refusal } });
                return;
            }
            if (ticketed)
            {
                // Executed and completed go out back to back as soon as Execute returns, without
                // waiting for any motion the command starts. Machinekit sends completed only once
                // the command has finished.
                reply(new Container { Type = ContainerType.MsgCmdExecuted, ReplyTicket = request.Ticket });
                reply(new Container { Type = ContainerType.MsgCmdCompleted, ReplyTicket = request.Ticket });
            }
        }

        private Container BuildStatus(string topic)
        {
            var m = machine_;
            var update = new Container { Type = ContainerType.MtEmcstatIncrementalUpdate };
            switch (topic)
            {
                case "motion":
                {
                    // Every motion field comes from the simulated machine or is a constant.
                    // Commanded, actual and joint positions all use the same array. Distance to go
                    // and the G5x and G92 offsets are always zero with G54 selected. Velocity,
                    // acceleration and limit flags are fixed. Machinekit reports measured feedback
                    // and its configured values here.
                    var motion = new EmcStatusMotion
                    {
                        Position = Position(m.Position),
                        ActualPosition = Position(m.Position),
                        JointPosition = Position(m.Position),
                        JointActualPosition = Position(m.Position),
                        Dtg = Position(new double[9]),
                        G5xOffset = Position(new double[9]),
                        G92Offset = Position(new double[9]),
                        G5xIndex = OriginIndex.OriginG54,
                        Enabled = m.IsOn,
                        Inpos = !m.Jogging && !m.Running,
                        Paused = m.InterpState == EmcInterpStateType.EmcInterpPaused,
                        State = m.Running ? RcsStatus.RcsExec : RcsStatus.RcsDone,
                        MotionType = m.Running ? MotionType.EmcMotionTypeFeed : MotionType.EmcMotionTypeNone,
                        MotionMode = m.Running ? EmcTrajectoryModeType.EmcTrajModeCoord : EmcTrajectoryModeType.EmcTrajModeFree,
                        CurrentLine = m.CurrentLine,
                        MotionLine = m.CurrentLine,
                        Id = m.CurrentLine,
                        Feedrate = m.FeedScale,
                        Rapidrate = m.RapidScale,
                        Spindlerate = m.SpindleScale,
                        SpindleEnabled = m.SpindleOn,
                        SpindleSpeed = m.SpindleOn ? m.SpindleSpeed : 0.0,
                        SpindleDirection = m.SpindleOn ? 1 : 0,
                        SpindleBrake = !m.SpindleOn,
                        FeedOverrideEnabled = true,
                        SpindleOverrideEnabled = true,
                        FeedHoldEnabled = true,
                        AdaptiveFeedEnabled = false,
                        MaxVelocity = 100.0,
                        MaxAcceleration = 1000.0,
                        Probing = false,
                        ProbeTripped = false,
                    };
                    for (int i = 0; i < m.Axes.Length; i++)
                    {
                        var axis = m.Axes[i];
                        motion.Axes.Add(new EmcStatusMotionAxis
                        {
                            Index = i,
                            Enabled = m.IsOn,
                            Fault = false,
                            Homed = m.Homed[axis],
                            Homing = false,
                            Inpos = true,
                            Input = m.Position[axis],
                            Output = m.Position[axis],
                            MinSoftLimit = false,
                            MaxSoftLimit = false,
                            MinHardLimit = false,
                            MaxHardLimit = false,
                            OverrideLimits = false,
                        });
                        motion.Limits.Add(new EmcStatusLimit { Index = i, Value = 0 });
                    }
                    // The inputs are always false or 0.0, and one input of each kind is listed per
                    // digital output. The I/O counts therefore follow DigitalOutputs, not a
                    // machine configuration.
                    for (int i = 0; i < m.DigitalOutputs.Length; i++)
                    {
                        motion.Douts.Add(new EmcStatusDigitalIO { Index = i, Value = m.DigitalOutputs[i] });
                        motion.Dins.Add(new EmcStatusDigitalIO { Index = i, Value = false });
                        motion.Aouts.Add(new EmcStatusAnalogIO { Index = i, Value = m.AnalogOutputs[i] });
                        motion.Ains.Add(new EmcStatusAnalogIO { Index = i, Value = 0.0 });
                    }
                    update.EmcStatusMotion = motion;
                    break;
                }
                case "config":
                {
                    // These values are constants: the name, cycle time, identity kinematics,
                    // mm/degree/minute units, velocities and override range. They are not read
                    // from a machine configuration as in Machinekit. Only the axis count and mask
                    // follow the options' axes, e.g. axes 0, 1 and 2 give the mask 1|2|4 = 7.
                    var config = new EmcStatusConfig
                    {
                        Name = "plain",
                        Axes = m.Axes.Length,
                        AxisMask = m.Axes.Aggregate(0, (mask, axis) => mask | (1 << axis)),
                        CycleTime = 0.001,
                        KinematicsType = EmcKinematicsType.KinTypeIdentity,
                        LinearUnits = EmcLinearUnitsType.LINEAR_UNITS_MM,
                        AngularUnits = EmcAngularUnitsType.ANGULAR_UNITS_DEG,
                        TimeUnits = EmcTimeUnitsType.TIME_UNITS_MINUTE,
                        PositionOffset = EmcPositionOffsetType.EmcPositionOffsetRelative,
                        PositionFeedback = EmcPositionFeedbackType.EmcPositionFeedbackActual,
                        DefaultVelocity = 10.0,
                        MaxVelocity = 100.0,
                        MinVelocity = 0.0,
                        DefaultAcceleration = 500.0,
                        MaxAcceleration = 1000.0,
                        DefaultLinearVelocity = 10.0,
                        MaxLinearVelocity = 100.0,
                        MinLinearVelocity = 0.0,
                        MaxFeedOverride = 2.0,
                        MinFeedOverride = 0.0,
                        MaxSpindleOverride = 1.0,
                        MinSpindleOverride = 1.0,
                    };
                    for (int i = 0; i < m.Axes.Length; i++)
                    {
                        config.Axis.Add(new EmcStatusConfigAxis
                        {
                            Index = i,
                            AxisType = m.Axes[i] >= 3 && m.Axes[i] <= 5 ? EmcAxisType.EmcAxisAngular : EmcAxisType.EmcAxisLinear,
                            MinPositionLimit = -10000.0,
                            MaxPositionLimit = 10000.0,
                            MaxVelocity = 100.0,
                            MaxAcceleration = 1000.0,
                            HomeSequence = 0,
                        });
                    }
                    update.EmcStatusConfig = config;
                    break;
                }
                case "io":
                    // Only estop, flood and mist follow the machine. Lube, lube level, tool in
                    // spindle, prepped pocket and tool offset are fixed values.
                    update.EmcStatusIo = new EmcStatusIo
                    {
                        Estop = m.TaskState == EmcTaskStateType.EmcTaskStateEstop,
                        Flood = m.Flood,
                        Mist = m.Mist,
                        Lube = false,
                        LubeLevel = true,
                        ToolInSpindle = 0,
                        PocketPrepped = 0,
                        ToolOffset = Position(new double[9]),
                    };
                    break;
                case "task":
                    update.EmcStatusTask = new EmcStatusTask
                    {
                        TaskMode = m.TaskMode,
                        TaskState = m.TaskState,
                        ExecState = m.ExecState,
                        File = m.File,
                        ReadLine = m.CurrentLine,
                        TotalLines = m.TotalLines,
                        TaskPaused = m.InterpState == EmcInterpStateType.EmcInterpPaused ? 1 : 0,
                        OptionalStop = false,
                        InputTimeout = false,
                    };
                    break;
                case "interp":
                    // The interpreter always reports an OK exit code and millimetre program units,
                    // whatever program is loaded.
                    update.EmcStatusInterp = new EmcStatusInterp
                    {
                        InterpState = m.InterpState,
                        InterpreterErrcode = EmcInterpExitCodeType.EmcInterpDefaultOk,
                        Command = m.MdiCommand,
                        ProgramUnits = EmcCanonUnitsType.CANON_UNITS_MM,
                    };
                    break;
            }
            return update;
        }

        private static Position Position(double[] p)
        {
            return new Position { X = p[0], Y = p[1], Z = p[2], A = p[3], B = p[4], C = p[5], U = p[6], V = p[7], W = p[8] };
        }

        #endregion

        #region Launchers

        private void LauncherSubscribed(string topic)
        {
            if (topic != LauncherTopic)
                return;
            launcherSubscribed_ = true;
            var update = new Container { Type = ContainerType.MtLauncherFullUpdate };
            update.Launchers.AddRange(launchers_);
            Publish(launcher_, LauncherTopic, update);
        }

        /// <summary>
        /// Start, kill and terminate change the launcher's state and add a line to its output; no
        /// process is run.
        /// </summary>
        private void LauncherCommand(Container request, Action<Container> reply)
        {
            var launcher = launchers_.FirstOrDefault(l => l.Index == request.Index);
            string refusal = null;
            if (launcher == null)
                refusal = $"No launcher {request.Index}";
            else if (request.Type == ContainerType.MtLauncherStart && launcher.Running)
                refusal = $"Launcher {launcher.Name} is already running";
            else if (request.Type != ContainerType.MtLauncherStart && request.Type != ContainerType.MtLauncherKill
                     && request.Type != ContainerType.MtLauncherTerminate)
                refusal = $"Unknown launcher command {request.Type}";
            else if (request.Type != ContainerType.MtLauncherStart && !launcher.Running)
                refusal = $"Launcher {launcher.Name} is not running";
            if (refusal != null)
            {
                reply(new Container { Type = ContainerType.MtLauncherError, Notes = { refusal } });
                return;
            }

            string line;
            if (request.Type == ContainerType.MtLauncherStart)
            {
                launcher.Running = true;
                launcher.Returncode = 0;
                line = $"{launcher.Name} started";
            }
            else
            {
                launcher.Running = false;
                launcher.Returncode = request.Type == ContainerType.MtLauncherKill ? -9 : -15;
                line = $"{launcher.Name} {(request.Type == ContainerType.MtLauncherKill ? "killed" : "terminated")}";
            }
            var output = new StdoutLine { Index = launcher.Outputs.Count, Line = line };
            launcher.Outputs.Add(output);

            var change = new Launcher
            {
                Index = launcher.Index,
                Running = launcher.Running,
                Terminating = false,
                Returncode = launcher.Returncode,
            };
            change.Outputs.Add(output);
            var update = new Container { Type = ContainerType.MtLauncherIncrementalUpdate };
            update.Launchers.Add(change);
            Publish(launcher_, LauncherTopic, update);
        }

        #endregion

        #region HAL remote components

        private void HalSubscribed(string topic)
        {
            if (halComponents_.ContainsKey(topic))
                PublishHalComponent(topic);
        }

        private void PublishHalComponent(string name)
        {
            var component = new Component { Name = name };
            component.Pins.AddRange(halComponents_[name]);
            var update = new Container { Type = ContainerType.MtHalrcompFullUpdate };
            update.Comps.Add(component);
            Publish(halComponent_, name, update);
        }

        /// <summary>
        /// A bind creates the component with the client's pins, or, for a component that exists,
        /// is refused unless it names the same pins with the same types (the component and its
        /// values stay as they are); either way the component goes to its subscribers in full. A
        /// set-pin takes the value and sends it back to the component's subscribers.
        /// </summary>
        private void HalCommand(Container request, Action<Container> reply)
        {
            if (request.Type == ContainerType.MtHalrcommandBind)
            {
                foreach (var bound in request.Comps)
                {
                    if (halComponents_.TryGetValue(bound.Name, out var existing))
                    {
                        var mismatch = PinSetMismatch(bound, existing);
                        if (mismatch != null)
                        {
                            reply(new Container { Type = ContainerType.MtError, Notes = { $"Component {bound.Name}: {mismatch}" } });
                            continue;
                        }
                    }
                    else
                    {
                        var pins = new List<Pin>();
                        foreach (var pin in bound.Pins)
                        {
                            var copy = Serializer.DeepClone(pin);
                            copy.Handle = nextHandle_++;
                            halHandles_[copy.Handle] = bound.Name;
                            pins.Add(copy);
                        }
                        halComponents_[bound.Name] = pins;
                    }
                    if (halSubscribed_.Contains(bound.Name))
                        PublishHalComponent(bound.Name);
                }
                return;
            }

            if (request.Type != ContainerType.MtHalrcommandSetPin)
            {
                reply(new Container { Type = ContainerType.MtError, Notes = { $"Unknown HAL command {request.Type}" } });
                return;
            }
            foreach (var set in request.Pins)
            {
                if (!halHandles_.TryGetValue(set.Handle, out var name))
                {
                    reply(new Container { Type = ContainerType.MtError, Notes = { $"No pin with handle {set.Handle}" } });
                    continue;
                }
                var pin = halComponents_[name].First(p => p.Handle == set.Handle);
                if (set.ShouldSerializeHalbit()) pin.Halbit = set.Halbit;
                if (set.ShouldSerializeHalfloat()) pin.Halfloat = set.Halfloat;
                if (set.ShouldSerializeHals32()) pin.Hals32 = set.Hals32;
                if (set.ShouldSerializeHalu32()) pin.Halu32 = set.Halu32;

                var echo = new Pin { Handle = pin.Handle };
                if (pin.ShouldSerializeHalbit()) echo.Halbit = pin.Halbit;
                if (pin.ShouldSerializeHalfloat()) echo.Halfloat = pin.Halfloat;
                if (pin.ShouldSerializeHals32()) echo.Hals32 = pin.Hals32;
                if (pin.ShouldSerializeHalu32()) echo.Halu32 = pin.Halu32;
                var update = new Container { Type = ContainerType.MtHalrcompIncrementalUpdate };
                update.Pins.Add(echo);
                Publish(halComponent_, name, update);
            }
        }

        /// <summary>
        /// Why a bind does not match the existing component's pins (names and types), or null.
        /// </summary>
        private static string PinSetMismatch(Component bound, List<Pin> existing)
        {
            if (bound.Pins.Count != existing.Count)
                return $"pin count mismatch: {existing.Count} here, {bound.Pins.Count} requested";
            foreach (var pin in bound.Pins)
            {
                var match = existing.FirstOrDefault(p => p.Name == pin.Name);
                if (match == null)
                    return $"pin {pin.Name} does not exist";
                if (match.Type != pin.Type)
                    return $"pin {pin.Name} type mismatch";
            }
            return null;
        }

        #endregion
    }
}
