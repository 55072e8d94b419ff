// Stand-in for the Machinekit controller host: the machine behind it, a plain one. Axes move to the
// commanded place at once (a continuous jog moves at its velocity until aborted), a program runs
// one line a cycle, and the task/interpreter state follows the commands as LinuxCNC's does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Bellefen.ProtocolBuffers;

namespace Solsarel.Stubs.Controller
{
    /// <summary>
    /// Keeps the whole machine state in memory and changes it only through Execute and Cycle.
    /// Execute applies one decoded command, or returns a refusal text and leaves the state as it
    /// was. Cycle is given the seconds elapsed. It moves continuously jogging axes by velocity
    /// times seconds. While the interpreter is reading, it also runs the next stored program line
    /// through the same RunLine that MDI commands use. Position, Homed and the jog velocities are
    /// indexed by a letter's place in AxisLetters, so axis commands reach only the indexes listed
    /// in Axes, and program lines naming any other axis are refused. A line refused during a run
    /// stops the program, sets the exec state to error and leaves the text in ProgramError.
    /// </summary>
    internal sealed class PlainMachine
    {
        public const string AxisLetters = "XYZABCUVW";

        private readonly string programDirectory_;
        private readonly double[] jogVelocity_ = new double[9];
        private string[] program_ = Array.Empty<string>();
        private int nextLine_;
        private bool stepping_;
        private bool absolute_ = true;

        public PlainMachine(string axes, string programDirectory)
        {
            Axes = axes.ToUpperInvariant().Select(c => AxisLetters.IndexOf(c)).Where(i => i >= 0).ToArray();
            Homed = new bool[9];
            programDirectory_ = programDirectory;
        }

        /// <summary>
        /// Indexes into AxisLetters of the axes the machine has.
        /// </summary>
        public int[] Axes { get; }
        public double[] Position { get; } = new double[9];
        public bool[] Homed { get; }
        public EmcTaskStateType TaskState { get; private set; } = EmcTaskStateType.EmcTaskStateEstop;
        public EmcTaskModeType TaskMode { get; private set; } = EmcTaskModeType.EmcTaskModeManual;
        public EmcInterpStateType InterpState { get; private set; } = EmcInterpStateType.EmcInterpIdle;
        public EmcTaskExecStateType ExecState { get; private set; } = EmcTaskExecStateType.EmcTaskExecDone;
        public string File { get; private set; } = string.Empty;
        public int TotalLines => program_.Length;
        /// <summary>
        /// The line last executed, counting from 1.
        /// </summary>
        public int CurrentLine { get; private set; }
        public string MdiCommand { get; private set; } = string.Empty;
        public bool SpindleOn { get; private set; }
        public double SpindleSpeed { get; private set; }
        public bool Flood { get; private set; }
        public bool Mist { get; private set; }
        public double FeedScale { get; private set; } = 1.0;
        public double RapidScale { get; private set; } = 1.0;
        public double SpindleScale { get; private set; } = 1.0;
        public bool[] DigitalOutputs { get; } = new bool[4];
        public double[] AnalogOutputs { get; } = new double[4];

        public bool IsOn => TaskState == EmcTaskStateType.EmcTaskStateOn;
        public bool Running => InterpState != EmcInterpStateType.EmcInterpIdle;
        public bool Jogging => jogVelocity_.Any(v => v != 0.0);

        /// <summary>
        /// Carries out one command; returns why it is refused, or null when done.
        /// </summary>
        public string Execute(Container command)
        {
            var p = command.EmcCommandParams ?? new EmcCommandParameters();
            switch (command.Type)
            {
                case ContainerType.MsgEmcTaskSetState:
                    return SetState(p.TaskState);
                case ContainerType.MsgEmcTaskSetMode:
                    if (Running && p.TaskMode != TaskMode)
                        return "Cannot change the mode while a program runs";
                    TaskMode = p.TaskMode;
                    return null;
                case ContainerType.MsgEmcTaskAbort:
                    Stop();
                    return null;
                case ContainerType.MsgEmcAxisHome:
                case ContainerType.MsgEmcAxisUnhome:
                {
                    var refusal = RequireOn(EmcTaskModeType.EmcTaskModeManual) ?? RequireAxis(p.Index, true);
                    if (refusal != null)
                        return refusal;
                    bool home = command.Type == ContainerType.MsgEmcAxisHome;
                    foreach (var axis in (int)p.Index == -1 ? Axes : new[] { Axes[(int)p.Index] })
                    {
                        Homed[axis] = home;
                        // Homing sets the position to 0 at once, whereas LinuxCNC runs a homing
                        // move and ends at the axis's configured home position, which need not be
                        // 0.
                        if (home)
                            Position[axis] = 0.0;
                    }
                    return null;
                }
                case ContainerType.MsgEmcAxisJog:
                case ContainerType.MsgEmcAxisIncrJog:
                {
                    var refusal = RequireOn(EmcTaskModeType.EmcTaskModeManual) ?? RequireAxis(p.Index, false);
                    if (refusal != null)
                        return refusal;
                    var axis = Axes[(int)p.Index];
                    if (command.Type == ContainerType.MsgEmcAxisJog)
                        jogVelocity_[axis] = p.Velocity;
                    else
                        Position[axis] += Math.Sign(p.Velocity) * Math.Abs(p.Distance);
                    return null;
                }
                case ContainerType.MsgEmcAxisAbort:
                    if ((int)p.Index == -1 || p.Index >= Axes.Length)
                        Array.Clear(jogVelocity_);
                    else
                        jogVelocity_[Axes[(int)p.Index]] = 0.0;
                    return null;
                case ContainerType.MsgEmcTaskPlanExecute:
                {
                    var refusal = RequireOn(EmcTaskModeType.EmcTaskModeMdi) ?? (Running ? "The interpreter is busy" : null);
                    if (refusal != null)
                        return refusal;
                    MdiCommand = p.Command ?? string.Empty;
                    return RunLine(MdiCommand);
                }
                case ContainerType.MsgEmcTaskPlanOpen:
                    return Open(p.Path);
                case ContainerType.MsgEmcTaskPlanRun:
                {
                    var refusal = RequireOn(EmcTaskModeType.EmcTaskModeAuto) ?? RequireIdleProgram();
                    if (refusal != null)
                        return refusal;
                    Start(Math.Max(p.LineNumber - 1, 0), false);
                    return null;
                }
                case ContainerType.MsgEmcTaskPlanStep:
                    if (InterpState == EmcInterpStateType.EmcInterpPaused)
                    {
                        stepping_ = true;
                        InterpState = EmcInterpStateType.EmcInterpReading;
                        return null;
                    }
                    {
                        var refusal = RequireOn(EmcTaskModeType.EmcTaskModeAuto) ?? RequireIdleProgram();
                        if (refusal != null)
                            return refusal;
                        Start(0, true);
                        return null;
                    }
                case ContainerType.MsgEmcTaskPlanPause:
                    if (InterpState == EmcInterpStateType.EmcInterpReading)
                        InterpState = EmcInterpStateType.EmcInterpPaused;
                    return null;
                case ContainerType.MsgEmcTaskPlanResume:
                    if (InterpState == EmcInterpStateType.EmcInterpPaused)
                    {
                        stepping_ = false;
                        InterpState = EmcInterpStateType.EmcInterpReading;
                    }
                    return null;
                case ContainerType.MsgEmcCoolantFloodOn:
                case ContainerType.MsgEmcCoolantFloodOff:
                    Flood = command.Type == ContainerType.MsgEmcCoolantFloodOn;
                    return null;
                case ContainerType.MsgEmcCoolantMistOn:
                case ContainerType.MsgEmcCoolantMistOff:
                    Mist = command.Type == ContainerType.MsgEmcCoolantMistOn;
                    return null;
                case ContainerType.MsgEmcSpindleOn:
                    SpindleOn = true;
                    SpindleSpeed = p.Velocity;
                    return null;
                case ContainerType.MsgEmcSpindleOff:
                    SpindleOn = false;
                    return null;
                case ContainerType.MsgEmcTrajSetScale:
                    FeedScale = p.Scale;
                    return null;
                case ContainerType.MsgEmcTrajSetRapidScale:
                    RapidScale = p.Scale;
                    return null;
                case ContainerType.MsgEmcTrajSetSpindleScale:
                    SpindleScale = p.Scale;
                    return null;
                case ContainerType.MsgEmcIoSetDigitalOutput:
                case ContainerType.MsgEmcIoSetAnalogOutput:
                    if (p.Index >= DigitalOutputs.Length)
                        return $"No output {p.Index}";
                    if (command.Type == ContainerType.MsgEmcIoSetDigitalOutput)
                        DigitalOutputs[p.Index] = p.Enable;
                    else
                        AnalogOutputs[p.Index] = p.Value;
                    return null;
                case ContainerType.MsgEmcTaskPlanInit:
                case ContainerType.MsgEmcTaskPlanSynch:
                case ContainerType.MsgEmcTaskPlanSetBlockDelete:
                case ContainerType.MsgEmcTaskPlanSetOptionalStopEnable:
                case ContainerType.MsgEmcSetDebug:
                case ContainerType.MsgEmcSpindleBrakeEngage:
                case ContainerType.MsgEmcSpindleBrakeRelease:
                case ContainerType.MsgEmcTrajSetSpindleOverrideEnable:
                case ContainerType.MsgEmcMotionAdaptive:
                case ContainerType.MsgEmcTrajSetFhEnable:
                case ContainerType.MsgEmcTrajSetFoEnable:
                case ContainerType.MsgEmcTrajSetMaxVelocity:
                case ContainerType.MsgEmcTrajSetMode:
                case ContainerType.MsgEmcAxisOverrideLimits:
                case ContainerType.MsgEmcAxisSetMaxPosLimit:
                case ContainerType.MsgEmcAxisSetMinPosLimit:
                case ContainerType.MsgEmcAxisSetMaxVelocity:
                case ContainerType.MsgEmcAxisSetMaxAcceleration:
                case ContainerType.MsgEmcToolLoadToolTable:
                case ContainerType.MsgEmcToolSetToolTable:
                    // Accepted; nothing of the plain machine's status depends on them.
                    return null;
                default:
                    return $"Unknown command {command.Type}";
            }
        }

        /// <summary>
        /// Advances a cycle: continuous jogs move, a running program executes its next line.
        /// </summary>
        public void Cycle(double seconds)
        {
            for (int i = 0; i < jogVelocity_.Length; i++)
                Position[i] += jogVelocity_[i] * seconds;

            if (InterpState != EmcInterpStateType.EmcInterpReading)
                return;
            if (nextLine_ >= program_.Length)
            {
                EndProgram();
                return;
            }
            CurrentLine = nextLine_ + 1;
            var refusal = RunLine(program_[nextLine_++]);
            if (refusal != null)
            {
                ProgramError = $"Line {CurrentLine}: {refusal}";
                Stop();
                ExecState = EmcTaskExecStateType.EmcTaskExecError;
            }
            else if (stepping_)
            {
                InterpState = EmcInterpStateType.EmcInterpPaused;
            }
        }

        /// <summary>
        /// Set when a running program stops on a line it cannot do; the host reports and clears it.
        /// </summary>
        public string ProgramError { get; set; }

        private string SetState(EmcTaskStateType state)
        {
            if (state == EmcTaskStateType.EmcTaskStateOn && TaskState == EmcTaskStateType.EmcTaskStateEstop)
                return "Cannot turn the machine on while in estop";
            if (state != EmcTaskStateType.EmcTaskStateOn)
                Stop();
            TaskState = state;
            return null;
        }

        private string RequireOn(EmcTaskModeType mode)
        {
            if (!IsOn)
                return "The machine is not on";
            if (TaskMode != mode)
                return $"Cannot do that in {TaskMode.ToString().Substring("EmcTaskMode".Length).ToUpperInvariant()} mode";
            return null;
        }

        private string RequireAxis(uint index, bool allowAll)
        {
            if (allowAll && (int)index == -1)
                return null;
            return index < Axes.Length ? null : $"No axis {(int)index}";
        }

        private string RequireIdleProgram()
        {
            if (Running)
                return "A program is already running";
            return program_.Length == 0 ? "No program is open" : null;
        }

        private string Open(string path)
        {
            if (Running)
                return "A program is running";
            var file = path;
            if (!System.IO.File.Exists(file) && Directory.Exists(programDirectory_) && !string.IsNullOrEmpty(path))
                file = Directory.EnumerateFiles(programDirectory_, System.IO.Path.GetFileName(path), SearchOption.AllDirectories).FirstOrDefault();
            if (string.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
                return $"Unable to open file {path}";
            program_ = System.IO.File.ReadAllLines(file);
            File = path;
            CurrentLine = 0;
            return null;
        }

        private void Start(int line, bool step)
        {
            nextLine_ = line;
            stepping_ = step;
            InterpState = EmcInterpStateType.EmcInterpReading;
            ExecState = EmcTaskExecStateType.EmcTaskExecWaitingForMotion;
        }

        private void EndProgram()
        {
            InterpState = EmcInterpStateType.EmcInterpIdle;
            ExecState = EmcTaskExecStateType.EmcTaskExecDone;
            stepping_ = false;
        }

        private void Stop()
        {
            Array.Clear(jogVelocity_);
            EndProgram();
        }

        /// <summary>
        /// Runs one line of G-code: axis words move to the end point (G90/G91), M2/M30 end the program,
        /// M3/M4/M5 and M7/M8/M9 switch spindle and coolant; other codes, O-word lines and lines with
        /// parameters are taken and do nothing. Returns why the line is refused.
        /// </summary>
        private string RunLine(string line)
        {
            var words = new List<(char Letter, double Value)>();
            var text = line ?? string.Empty;
            int semicolon = text.IndexOf(';');
            if (semicolon >= 0)
                text = text.Substring(0, semicolon);
            for (int i = 0; i < text.Length;)
            {
                char c = char.ToUpperInvariant(text[i]);
                if (c == '(')
                {
                    int close = text.IndexOf(')', i);
                    i = close < 0 ? text.Length : close + 1;
                    continue;
                }
                if (char.IsWhiteSpace(c) || c == '%')
                {
                    i++;
                    continue;
                }
                if (c == 'O' || c == '#' || c == '[')
                    return null;
                if (!char.IsLetter(c))
                    return $"Bad character '{c}'";
                int start = ++i;
                while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.' || text[i] == '-' || text[i] == '+' || text[i] == ' '))
                    i++;
                if (!double.TryParse(text.Substring(start, i - start).Replace(" ", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return $"Word {c} has no number";
                words.Add((c, value));
            }

            bool end = false;
            foreach (var (letter, value) in words)
            {
                if (letter == 'G')
                {
                    if (value == 90) absolute_ = true;
                    else if (value == 91) absolute_ = false;
                }
                else if (letter == 'M')
                {
                    // M3 and M4 both only set SpindleOn, so the reverse direction that M4 gives in
                    // LinuxCNC is not kept. M2 and M30 only end the run, whereas LinuxCNC's
                    // program end also returns to G90 and turns the spindle and coolant off.
                    if (value == 2 || value == 30) end = true;
                    else if (value == 3 || value == 4) SpindleOn = true;
                    else if (value == 5) SpindleOn = false;
                    else if (value == 7) Mist = true;
                    else if (value == 8) Flood = true;
                    else if (value == 9) { Mist = false; Flood = false; }
                }
                else if (letter == 'S')
                {
                    SpindleSpeed = value;
                }
            }

            foreach (var (letter, value) in words)
            {
                int axis = AxisLetters.IndexOf(letter);
                if (axis < 0)
                    continue;
                if (!Axes.Contains(axis))
                    return $"The machine has no {letter} axis";
                Position[axis] = absolute_ ? value : Position[axis] + value;
            }

            if (end)
                EndProgram();
            return null;
        }
    }
}
