namespace Bellefen.Core
{
   using System;

    /// <summary>
    /// Received marks a queued command before the controller reports on it.
    /// </summary>
    public enum RcsStatus
   {
      Uninitialized,
      Done,
      Execute,
      Error,
      Received,  // temporary status for queued messages, not an actual rcs_status_t

      // Other spellings callers use.
      Exec = Execute,
      RCS_EXEC = Execute,
      RCS_DONE = Done
   }

    public enum TaskMode
   {
      Manual,
      Automatic,
      MDI,

      // Other spellings callers use.
      EMC_TASK_MODE_MANUAL = Manual,
      TASK_MODE_MANUAL = Manual,
      Auto = Automatic,
      AUTO = Automatic,
      TASK_MODE_AUTO = Automatic,
      Mdi = MDI
   }

    public enum TaskState
   {
      Estop,
      EstopReset,
      Off,
      On,

      // Another spelling callers use.
      EStopReset = EstopReset
   }
    public enum TaskExecState
   {
      Error,
      Done,
      WaitingForMotion,
      WaitingForMotionQueue,
      WaitingForIo,
      WaitingForMotionAndIo,
      WaitingForDelay,
      WaitingForSystemCmd,
      WaitingForSpindleOriented,

      // Other spellings callers use; Waiting is the task waiting for motion to finish.
      TASK_EXEC_ERROR = Error,
      TASK_EXEC_DONE = Done,
      Waiting = WaitingForMotion
   }

    public enum InterpState
   {
      Idle,
      Reading,
      Paused,
      Waiting,

      // Another spelling callers use.
      INTERP_IDLE = Idle
   }

    // InterpExitCode indicates the various return codes from interpreters, etc. 
    public enum InterpExitCode
   {
      Ok, //!< Success
      Exit, //!< Successful exit
      ExecuteFinish, //!< Something from Execute finished, and a new one can now come in 
      EndFile, //!< End of file
      FileNotOpen, //!< File not open
      Error  //!< Some error has occurred 
   }

    public enum LinearUnits
   {
      IN,
      MM,
      CM
   }

    public enum AngularUnits
   {
      Degree,
      Radian,
      Grad,

      // Another spelling callers use.
      Degrees = Degree
   }

    public enum TimeUnits
   {
      Minute,
      Second
   }


    public enum MotionType //!< motion types returned by emcTrajGetMotionType()

   {
      None,          //!< no motion. Also for TU_TRAJ_ERROR
      Traverse,      //!< traverse/rapid. Also for G0, TU_TRAJ_RAPID
      Feed,          //!< linear feed move. Also for G1, TU_TRAJ_FEED
      Arc,           //!< circular/helical feed. Also for G2, G3, TU_TRAJ_CIRCLE
      Toolchange,    //!< toolchange motion
      Probing,       //!< probing motion
      IndexRotary,   //!< rotary axes changing index, normally locked
   }

    public enum TrajectoryMode
   {
      Free,  //!< independent-axes motion, as in joint-based jogging. Also for TU_TRAJ_FREE
      Coord,  //!< coordinated-axes motion, as in normal G-code. Also for TU_TRAJ_COORD
      Teleop  //!< teleoperated-axis motion.
   }

    public enum PositionFeedbackType
   {
      Actual,
      Commanded
   }

    public enum PositionOffsetType
   {
      Relative,
      Machine
   }

    public enum OriginIndex
   {
      Unknown,
      G54,
      G55,
      G56,
      G57,
      G58,
      G59,
      G59_1,
      G59_2,
      G59_3
   }


   /// <summary>
   /// Values are single bits so axes combine, e.g. X | Z is 0x05.
   /// </summary>
   [Flags]
   public enum AxisPresenceFlags
   {
      None = 0x0,
      X = 0x01,
      Y = 0x02,
      Z = 0x04,
      A = 0x08,
      B = 0x010,
      C = 0x20,
      U = 0x040,
      V = 0x080,
      W = 0x0100
   }

   public enum AxisType
   {
      None,
      Linear,
      Angular
   }

   /// <summary>
   /// Final and intermediate outcomes a command ticket can report to its callback.
   /// </summary>
   public enum CommandStatusType
   {
      None,
      Aborted,
      Executed,
      Completed,
      Error,
      TimedOut,

      // Other spellings callers use. The service reports Executed (the ticket's acknowledgement)
      // and then Completed or Error; AutoController leaves Fail alone while it waits for Done, so
      // Fail is that acknowledgement. RCS_EXEC ends an incremental jog when reported and is not
      // the acknowledgement (the next queued jog waits for RCS_DONE): the service never reports it.
      Done = Completed,
      CompleteSuccess = Completed,
      CommandCompleted = Completed,
      RCS_DONE = Completed,
      RECEIVED = Completed,
      Executing = Executed,
      CommandExecuted = Executed,
      RecievedAck = Executed,
      Fail = Executed,
      ERROR = Error,
      CommandError = Error,
      Rejected = Error,
      RCS_ERROR = Error,
      CommandAborted = Aborted,
      AbortedByMessage = Aborted,
      AbortedByTask = Aborted,
      RCS_CANCELLED = Aborted,
      Timeout = TimedOut,
      CommandTimedOut = TimedOut,
      EXPIRED = TimedOut,
      Unknown = None,
      RCS_UNKNOWN = None,
      RCS_EXEC = 100
   }

   // At present the HAL types as reported in the machine status are not interfered with, but this approach is likely to be expanded
   // to more types and enums further in the future as the pin protobuf messages can be handled in a type safe way, and not purely
   // based on the currently reported string labels of values (HalType)

    public enum HalValueType
   {
      Bit,
      Float,
      S32,
      U32,
      S64,
      U64,
      String,
      Bytes,
      Int32,
      UInt32,
      Int64,
      UInt64,
      Double,
      Bool,
      Cartesian,
      LegacyCartesion,
      Pose,
      LegacyPose,

      // Other spellings callers use.
      Unsigned = U32,
      FLOATING_POINT = Float
   }

   public enum HalPinDirection
   {
      In,
      Out,
      IO,

      // Other spellings callers use: a GUI pin drives halui (out) or reads it (in).
      Input = In,
      HaluiToGui = In,
      OUT = Out,
      HalOut = Out,
      GuiToHalui = Out
   }

   public enum HalParamDirection
   {
      ReadOnly,
      ReadWrite,
   }

   public enum HalFunctionType
   {
      LegacyThread,
      XThread,
      Userland,
   }

   public enum IoType
   {
      Digital,
      Analog,
      Limit
   }

   public enum NcCodeType
   {
      G,
      M
   }

   public enum KinematicsType
   {
      Identity,
      Forward,
      Inverse,
      Both
   }

   public enum RemoteLogLevel
   {
      None,
      Error,
      Warning,
      Information,
      Debug,
      All
   }

   public enum RemoteLogOrigin
   {
      Kernel,
      RTUser,
      ULAPI
   }

   public enum RemoteMessageType
   {
      None,
      NmlError,
      NmlText,
      NmlDisplay,
      NmlLower,
      OperatorError,
      OperatorText,
      OperatorDisplay
   }

}
