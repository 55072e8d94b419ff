/*
 * Translates status enums between the protobuf types and the core types, each through a switch
 * whose default case catches every value not listed. Task mode, task state and trajectory mode
 * convert both ways; exec state, RCS status and motion type are only read from the wire. For the
 * two-way pairs, a listed value sent out and read back returns itself, and the value reached
 * through the default case pairs with the default case of the reverse map.
 */
using Bellefen.Core;
using Pb = Bellefen.ProtocolBuffers;

namespace Bellefen.Service
{
    /// <summary>
    /// Conversions between the task and motion status enums and their protobuf counterparts. A
    /// wire value with no match maps to the first member of the target enum.
    /// </summary>
    internal static class StatusEnumMaps
    {
        /// <summary>
        /// Eight wire values have their own case; any other, including a number the enum does not
        /// define, becomes Error.
        /// </summary>
        internal static TaskExecState MapFromPbEnum(this Pb.EmcTaskExecStateType s)
        {
            switch (s)
            {
                case Pb.EmcTaskExecStateType.EmcTaskExecDone: return TaskExecState.Done;
                case Pb.EmcTaskExecStateType.EmcTaskExecWaitingForMotion: return TaskExecState.WaitingForMotion;
                case Pb.EmcTaskExecStateType.EmcTaskExecWaitingForMotionQueue: return TaskExecState.WaitingForMotionQueue;
                case Pb.EmcTaskExecStateType.EmcTaskExecWaitingForIo: return TaskExecState.WaitingForIo;
                case Pb.EmcTaskExecStateType.EmcTaskExecWaitingForMotionAndIo: return TaskExecState.WaitingForMotionAndIo;
                case Pb.EmcTaskExecStateType.EmcTaskExecWaitingForDelay: return TaskExecState.WaitingForDelay;
                case Pb.EmcTaskExecStateType.EmcTaskExecWaitingForSystemCmd: return TaskExecState.WaitingForSystemCmd;
                case Pb.EmcTaskExecStateType.EmcTaskExecWaitingForSpindleOriented: return TaskExecState.WaitingForSpindleOriented;
                default: return TaskExecState.Error;
            }
        }

        /// <summary>
        /// EmcTaskModeManual has no case of its own, so it and any unknown value both read as
        /// Manual.
        /// </summary>
        internal static TaskMode MapFromPbEnum(this Pb.EmcTaskModeType m)
        {
            switch (m)
            {
                case Pb.EmcTaskModeType.EmcTaskModeAuto: return TaskMode.Automatic;
                case Pb.EmcTaskModeType.EmcTaskModeMdi: return TaskMode.MDI;
                default: return TaskMode.Manual;
            }
        }

        /// <summary>
        /// Manual and any other unlisted TaskMode go out as EmcTaskModeManual.
        /// </summary>
        internal static Pb.EmcTaskModeType MapToPbEnum(this TaskMode m)
        {
            switch (m)
            {
                case TaskMode.Automatic: return Pb.EmcTaskModeType.EmcTaskModeAuto;
                case TaskMode.MDI: return Pb.EmcTaskModeType.EmcTaskModeMdi;
                default: return Pb.EmcTaskModeType.EmcTaskModeManual;
            }
        }

        /// <summary>
        /// EmcTaskStateEstop and any unrecognised state both read as Estop, so an unknown value
        /// shows the machine as stopped.
        /// </summary>
        internal static TaskState MapFromPbEnum(this Pb.EmcTaskStateType s)
        {
            switch (s)
            {
                case Pb.EmcTaskStateType.EmcTaskStateEstopReset: return TaskState.EstopReset;
                case Pb.EmcTaskStateType.EmcTaskStateOff: return TaskState.Off;
                case Pb.EmcTaskStateType.EmcTaskStateOn: return TaskState.On;
                default: return TaskState.Estop;
            }
        }

        /// <summary>
        /// Estop and any unlisted TaskState go out as EmcTaskStateEstop.
        /// </summary>
        internal static Pb.EmcTaskStateType MapToPbEnum(this TaskState s)
        {
            switch (s)
            {
                case TaskState.EstopReset: return Pb.EmcTaskStateType.EmcTaskStateEstopReset;
                case TaskState.Off: return Pb.EmcTaskStateType.EmcTaskStateOff;
                case TaskState.On: return Pb.EmcTaskStateType.EmcTaskStateOn;
                default: return Pb.EmcTaskStateType.EmcTaskStateEstop;
            }
        }

        /// <summary>
        /// Four wire statuses are mapped; everything else reads as Uninitialized.
        /// </summary>
        internal static RcsStatus MapFromPbEnum(this Pb.RcsStatus s)
        {
            switch (s)
            {
                case Pb.RcsStatus.RcsDone: return RcsStatus.Done;
                case Pb.RcsStatus.RcsExec: return RcsStatus.Execute;
                case Pb.RcsStatus.RcsError: return RcsStatus.Error;
                case Pb.RcsStatus.RcsReceived: return RcsStatus.Received;
                default: return RcsStatus.Uninitialized;
            }
        }

        /// <summary>
        /// Six motion types have cases, for example EmcMotionTypeIndexrotary becomes IndexRotary;
        /// any other value becomes None.
        /// </summary>
        internal static MotionType MapFromPbEnum(this Pb.MotionType t)
        {
            switch (t)
            {
                case Pb.MotionType.EmcMotionTypeTraverse: return MotionType.Traverse;
                case Pb.MotionType.EmcMotionTypeFeed: return MotionType.Feed;
                case Pb.MotionType.EmcMotionTypeArc: return MotionType.Arc;
                case Pb.MotionType.EmcMotionTypeToolchange: return MotionType.Toolchange;
                case Pb.MotionType.EmcMotionTypeProbing: return MotionType.Probing;
                case Pb.MotionType.EmcMotionTypeIndexrotary: return MotionType.IndexRotary;
                default: return MotionType.None;
            }
        }

        /// <summary>
        /// EmcTrajModeFree and unknown values both read as Free.
        /// </summary>
        internal static TrajectoryMode MapFromPbEnum(this Pb.EmcTrajectoryModeType m)
        {
            switch (m)
            {
                case Pb.EmcTrajectoryModeType.EmcTrajModeCoord: return TrajectoryMode.Coord;
                case Pb.EmcTrajectoryModeType.EmcTrajModeTeleop: return TrajectoryMode.Teleop;
                default: return TrajectoryMode.Free;
            }
        }

        /// <summary>
        /// Free and any unlisted TrajectoryMode go out as EmcTrajModeFree.
        /// </summary>
        internal static Pb.EmcTrajectoryModeType MapToPbEnum(this TrajectoryMode m)
        {
            switch (m)
            {
                case TrajectoryMode.Coord: return Pb.EmcTrajectoryModeType.EmcTrajModeCoord;
                case TrajectoryMode.Teleop: return Pb.EmcTrajectoryModeType.EmcTrajModeTeleop;
                default: return Pb.EmcTrajectoryModeType.EmcTrajModeFree;
            }
        }
    }
}
