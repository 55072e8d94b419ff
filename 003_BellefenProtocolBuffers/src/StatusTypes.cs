/*
 * Declares protobuf-net enums for task, interpreter, kinematics, unit and motion status; each
 * ProtoEnum Name is the schema name, and the numeric value is what goes on the wire. Six enums add
 * an alias member with no ProtoEnum attribute that shares the value of an attributed member,
 * giving a second C# name for the same number. Because an alias equals its target, a switch cannot
 * list both as cases, and ToString on such a value may return either name. Most enums start at 1,
 * so default(T) for them is an unnamed 0.
 */
namespace Bellefen.ProtocolBuffers
{
  [global::ProtoBuf.ProtoContract(Name = @"EmcTaskExecStateType")]
  public enum EmcTaskExecStateType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_EXEC_ERROR")]
    EmcTaskExecError = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_EXEC_DONE")]
    EmcTaskExecDone = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_EXEC_WAITING_FOR_MOTION")]
    EmcTaskExecWaitingForMotion = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_EXEC_WAITING_FOR_MOTION_QUEUE")]
    EmcTaskExecWaitingForMotionQueue = 4,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_EXEC_WAITING_FOR_IO")]
    EmcTaskExecWaitingForIo = 5,
    /// <summary>
    /// No member has value 6; a cast of 6 yields an unnamed value whose ToString is "6".
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_EXEC_WAITING_FOR_MOTION_AND_IO")]
    EmcTaskExecWaitingForMotionAndIo = 7,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_EXEC_WAITING_FOR_DELAY")]
    EmcTaskExecWaitingForDelay = 8,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_EXEC_WAITING_FOR_SYSTEM_CMD")]
    EmcTaskExecWaitingForSystemCmd = 9,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_EXEC_WAITING_FOR_SPINDLE_ORIENTED")]
    EmcTaskExecWaitingForSpindleOriented = 10,
  }

  /// <summary>
  /// Manual, auto and MDI are 1 to 3; 0 has no name.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"EmcTaskModeType")]
  public enum EmcTaskModeType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_MODE_MANUAL")]
    EmcTaskModeManual = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_MODE_AUTO")]
    EmcTaskModeAuto = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_MODE_MDI")]
    EmcTaskModeMdi = 3,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcTaskStateType")]
  public enum EmcTaskStateType
  {
    /// <summary>
    /// ESTOP is 1 and ON is 4; default(EmcTaskStateType) is 0, which matches neither.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_STATE_ESTOP")]
    EmcTaskStateEstop = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_STATE_ESTOP_RESET")]
    EmcTaskStateEstopReset = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_STATE_OFF")]
    EmcTaskStateOff = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_STATE_ON")]
    EmcTaskStateOn = 4,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcInterpStateType")]
  public enum EmcInterpStateType
  {
    /// <summary>
    /// Idle is 1 and waiting 4; the four states are consecutive, with no value for 0.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_INTERP_IDLE")]
    EmcInterpIdle = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_INTERP_READING")]
    EmcInterpReading = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_INTERP_PAUSED")]
    EmcInterpPaused = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TASK_INTERP_WAITING")]
    EmcInterpWaiting = 4,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcInterpExitCodeType")]
  public enum EmcInterpExitCodeType
  {
    /// <summary>
    /// Starts at 0, so default(EmcInterpExitCodeType) is the OK member and a fresh value reads as
    /// success.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_INTERP_EXIT_OK")]
    EmcInterpDefaultOk = 0,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_INTERP_EXIT_EXIT")]
    EmcInterpDefaultExit = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_INTERP_EXIT_EXECUTE_FINISH")]
    EmcInterpDefaultExecuteFinish = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_INTERP_EXIT_ENDFILE")]
    EmcInterpDefaultEndFile = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_INTERP_EXIT_FILE_NOT_OPEN")]
    EmcInterpDefaultFileNotOpen = 4,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_INTERP_EXIT_ERROR")]
    EmcInterpDefaultError = 5,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcKinematicsType")]
  public enum EmcKinematicsType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"KINEMATICS_IDENTITY")]
    KinTypeIdentity = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"KINEMATICS_FORWARD_ONLY")]
    KinTypeForward = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"KINEMATICS_INVERSE_ONLY")]
    KinTypeInverse = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"KINEMATICS_BOTH")]
    KinTypeBoth = 4,

    /// <summary>
    /// Alias of KinTypeIdentity (1) with no ProtoEnum attribute; KinematicsIdentity ==
    /// KinTypeIdentity is true, so code may use either name.
    /// </summary>
    KinematicsIdentity = KinTypeIdentity,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcTrajectoryModeType")]
  public enum EmcTrajectoryModeType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TRAJ_MODE_FREE")]
    EmcTrajModeFree = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TRAJ_MODE_COORD")]
    EmcTrajModeCoord = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_TRAJ_MODE_TELEOP")]
    EmcTrajModeTeleop = 3,
  }

  /// <summary>
  /// Member names keep the underscore form of the schema names, unlike the Pascal-case members of
  /// the enums above.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"EmcCanonUnitsType")]
  public enum EmcCanonUnitsType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"CANON_UNITS_INCHES")]
    CANON_UNITS_INCHES = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"CANON_UNITS_MM")]
    CANON_UNITS_MM = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"CANON_UNITS_CM")]
    CANON_UNITS_CM = 3,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcLinearUnitsType")]
  public enum EmcLinearUnitsType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"LINEAR_UNITS_INCH")]
    LINEAR_UNITS_INCH = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"LINEAR_UNITS_MM")]
    LINEAR_UNITS_MM = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"LINEAR_UNITS_CM")]
    LINEAR_UNITS_CM = 3,

    /// <summary>
    /// Alias sharing value 1 with LINEAR_UNITS_INCH; a switch with case LINEAR_UNITS_INCH and case
    /// LinearUnitsInch does not compile.
    /// </summary>
    LinearUnitsInch = LINEAR_UNITS_INCH,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcAngularUnitsType")]
  public enum EmcAngularUnitsType
  {
    /// <summary>
    /// The C# names DEG and RAD differ from the schema names DEGREES and RADIAN; GRAD matches.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"ANGULAR_UNITS_DEGREES")]
    ANGULAR_UNITS_DEG = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"ANGULAR_UNITS_RADIAN")]
    ANGULAR_UNITS_RAD = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"ANGULAR_UNITS_GRAD")]
    ANGULAR_UNITS_GRAD = 3,

    /// <summary>
    /// Alias for value 1, degrees.
    /// </summary>
    AngularUnitsDegrees = ANGULAR_UNITS_DEG,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcTimeUnitsType")]
  public enum EmcTimeUnitsType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"TIME_UNITS_MINUTE")]
    TIME_UNITS_MINUTE = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"TIME_UNITS_SECOND")]
    TIME_UNITS_SECOND = 2,

    /// <summary>
    /// Alias for value 1, minutes; only two units are defined, so 3 has no name here.
    /// </summary>
    TimeUnitsMinute = TIME_UNITS_MINUTE,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcAxisType")]
  public enum EmcAxisType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_AXIS_LINEAR")]
    EmcAxisLinear = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_AXIS_ANGULAR")]
    EmcAxisAngular = 2,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcPositionOffsetType")]
  public enum EmcPositionOffsetType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_CONFIG_RELATIVE_OFFSET")]
    EmcPositionOffsetRelative = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_CONFIG_MACHINE_OFFSET")]
    EmcPositionOffsetMachine = 2,

    /// <summary>
    /// Alias for value 1; EmcConfigRelativeOffset and EmcPositionOffsetRelative are the same
    /// number.
    /// </summary>
    EmcConfigRelativeOffset = EmcPositionOffsetRelative,
  }

  [global::ProtoBuf.ProtoContract(Name = @"EmcPositionFeedbackType")]
  public enum EmcPositionFeedbackType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_CONFIG_ACTUAL_FEEDBACK")]
    EmcPositionFeedbackActual = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"EMC_CONFIG_COMMANDED_FEEDBACK")]
    EmcPositionFeedbackCommanded = 2,

    /// <summary>
    /// Alias for value 1, actual feedback; commanded feedback (2) has no alias.
    /// </summary>
    EmcConfigActualFeedback = EmcPositionFeedbackActual,
  }

  /// <summary>
  /// Type of the move in progress, as reported by the trajectory planner.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"MotionType")]
  public enum MotionType
  {
    /// <summary>
    /// None is 0, so a default MotionType reads as no move; values run consecutively to 6.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"_EMC_MOTION_TYPE_NONE")]
    EmcMotionTypeNone = 0,
    [global::ProtoBuf.ProtoEnum(Name = @"_EMC_MOTION_TYPE_TRAVERSE")]
    EmcMotionTypeTraverse = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"_EMC_MOTION_TYPE_FEED")]
    EmcMotionTypeFeed = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"_EMC_MOTION_TYPE_ARC")]
    EmcMotionTypeArc = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"_EMC_MOTION_TYPE_TOOLCHANGE")]
    EmcMotionTypeToolchange = 4,
    [global::ProtoBuf.ProtoEnum(Name = @"_EMC_MOTION_TYPE_PROBING")]
    EmcMotionTypeProbing = 5,
    [global::ProtoBuf.ProtoEnum(Name = @"_EMC_MOTION_TYPE_INDEXROTARY")]
    EmcMotionTypeIndexrotary = 6,
  }

  /// <summary>
  /// Active work offset; OriginUnknown when the controller has not reported one.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"OriginIndex")]
  public enum OriginIndex
  {
    /// <summary>
    /// Unknown is 0, so default(OriginIndex) means no offset reported.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_UNKNOWN")]
    OriginUnknown = 0,
    /// <summary>
    /// G54 to G59.3 run consecutively from 1 to 9, so the nth listed offset is OriginG54 + (n - 1);
    /// for example OriginG56 is 1 + 2 = 3.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_G54")]
    OriginG54 = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_G55")]
    OriginG55 = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_G56")]
    OriginG56 = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_G57")]
    OriginG57 = 4,
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_G58")]
    OriginG58 = 5,
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_G59")]
    OriginG59 = 6,
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_G59_1")]
    OriginG591 = 7,
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_G59_2")]
    OriginG592 = 8,
    [global::ProtoBuf.ProtoEnum(Name = @"ORIGIN_G59_3")]
    OriginG593 = 9,
  }
}
