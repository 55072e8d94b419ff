/*
 * Maps each message type a Container can carry to the integer written on the wire and to the
 * schema name in its ProtoEnum attribute. The numbers fall in blocks by channel or subsystem:
 * shadow-channel types in the 40s, then heartbeats, HAL remote components, status, errors,
 * launcher and log messages, and finally task, axis, trajectory and spindle/tool commands from
 * 10000 up. Only the number travels, so a C# member can be renamed freely, but changing a value
 * breaks every peer built against the old one. Two names share 9000; every other value has exactly
 * one name.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// Message type of a Container (field 1). The number is what goes on the wire; a second name for
  /// the same number is an alias, so both spellings compare equal.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"ContainerType")]
  public enum ContainerType
  {
    /// <summary>
    /// Value 2 stands apart from every block below, and its C# name is the schema name in Pascal
    /// case; the 40s block below keeps the schema spelling instead.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_RTMESSAGE")]
    MtRtmessage = 2,

    // Topic subscription and blob transfer of the shadow channel.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_SUBSCRIBE")]
    MT_SUBSCRIBE = 40,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_SUBSCRIBE_DECREMENT")]
    MT_SUBSCRIBE_DECREMENT = 41,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_BLOB")]
    MT_BLOB = 42,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_METHOD_REPLY")]
    MT_METHOD_REPLY = 43,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_RAW_REPLY")]
    MT_RAW_REPLY = 44,

    // Heartbeats; a subscriber channel consumes them itself.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_PING")]
    MtPing = 210,
    /// <summary>
    /// 215 sits five above the ping at 210, not one, so code must not derive the acknowledge type
    /// by adding one to the ping.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_PING_ACKNOWLEDGE")]
    MtPingAcknowledge = 215,

    // HAL remote components: bind and set-pin go out on halrcmd, updates come on halrcomp.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_HALRCOMMAND_BIND")]
    MtHalrcommandBind = 256,
    /// <summary>
    /// Set-pin is 259, three above bind at 256; no member here uses 257 or 258.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_HALRCOMMAND_SET_PIN")]
    MtHalrcommandSetPin = 259,
    /// <summary>
    /// The full and incremental updates are adjacent (288, 289), the same pairing used for status
    /// at 400/401 and for the launcher at 8000/8001.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_HALRCOMP_FULL_UPDATE")]
    MtHalrcompFullUpdate = 288,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_HALRCOMP_INCREMENTAL_UPDATE")]
    MtHalrcompIncrementalUpdate = 289,

    // Status publisher.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMCSTAT_FULL_UPDATE")]
    MtEmcstatFullUpdate = 400,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMCSTAT_INCREMENTAL_UPDATE")]
    MtEmcstatIncrementalUpdate = 401,

    // Operator and NML messages on the error channel.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_OPERATOR_ERROR")]
    MtOperatorError = 511,
    /// <summary>
    /// The operator and NML messages run without gaps from 511 to 517, so a range test on 511..517
    /// selects exactly this group.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_OPERATOR_TEXT")]
    MtOperatorText = 512,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_OPERATOR_DISPLAY")]
    MtOperatorDisplay = 513,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_NML_ERROR")]
    MtNmlError = 514,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_NML_TEXT")]
    MtNmlText = 515,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_NML_DISPLAY")]
    MtNmlDisplay = 516,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_NML_LOWER")]
    MtNmlLower = 517,

    // Launcher.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_LAUNCHER_FULL_UPDATE")]
    MtLauncherFullUpdate = 8000,
    /// <summary>
    /// An 8001 carries only changed launcher fields, so it can only be applied on top of launcher
    /// state built from an earlier 8000.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_LAUNCHER_INCREMENTAL_UPDATE")]
    MtLauncherIncrementalUpdate = 8001,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_LAUNCHER_ERROR")]
    MtLauncherError = 8002,
    /// <summary>
    /// Start, kill and terminate form a second launcher block at 8010–8012, ten above the update
    /// and error block at 8000–8002.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_LAUNCHER_START")]
    MtLauncherStart = 8010,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_LAUNCHER_KILL")]
    MtLauncherKill = 8011,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_LAUNCHER_TERMINATE")]
    MtLauncherTerminate = 8012,

    [global::ProtoBuf.ProtoEnum(Name = @"MT_LOG_MESSAGE")]
    MtLogMessage = 8100,

    /// <summary>
    /// Error reply, to a launcher command as to a task command (MsgError is the same value).
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_ERROR")]
    MtError = 9000,
    /// <summary>
    /// MsgError is also 9000, so a switch cannot list both names as case labels (the compiler
    /// rejects the duplicate), and .NET does not fix which of the two names ToString returns for
    /// 9000.
    /// </summary>
    MsgError = MtError,

    // Task command replies, matched to the command by reply_ticket.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMCCMD_EXECUTED")]
    MsgCmdExecuted = 9010,
    /// <summary>
    /// Completed is 9011, one above executed at 9010; both lie below 10000, so neither can be
    /// mistaken for any of the commands listed from 10000 on.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMCCMD_COMPLETED")]
    MsgCmdCompleted = 9011,

    // Task commands.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_ABORT")]
    MsgEmcTaskAbort = 10000,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_RUN")]
    MsgEmcTaskPlanRun = 10001,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_PAUSE")]
    MsgEmcTaskPlanPause = 10002,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_STEP")]
    MsgEmcTaskPlanStep = 10003,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_RESUME")]
    MsgEmcTaskPlanResume = 10004,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_SYNCH")]
    MsgEmcTaskPlanSynch = 10005,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_EXECUTE")]
    MsgEmcTaskPlanExecute = 10006,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_OPEN")]
    MsgEmcTaskPlanOpen = 10007,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_INIT")]
    MsgEmcTaskPlanInit = 10008,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_SET_BLOCK_DELETE")]
    MsgEmcTaskPlanSetBlockDelete = 10009,
    /// <summary>
    /// The C# name adds Enable to the schema name MT_EMC_TASK_PLAN_SET_OPTIONAL_STOP; only 10010
    /// goes on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_PLAN_SET_OPTIONAL_STOP")]
    MsgEmcTaskPlanSetOptionalStopEnable = 10010,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_SET_MODE")]
    MsgEmcTaskSetMode = 10011,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TASK_SET_STATE")]
    MsgEmcTaskSetState = 10012,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_SET_DEBUG")]
    MsgEmcSetDebug = 10013,
    /// <summary>
    /// Shutdown is 10014 and closes the contiguous task block 10000–10014, although neither of its
    /// names has the EMC part that the other names carry.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_SHUTDOWN")]
    MsgShutdown = 10014,

    // Axis commands.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_HOME")]
    MsgEmcAxisHome = 10100,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_UNHOME")]
    MsgEmcAxisUnhome = 10101,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_JOG")]
    MsgEmcAxisJog = 10102,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_INCR_JOG")]
    MsgEmcAxisIncrJog = 10103,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_ABORT")]
    MsgEmcAxisAbort = 10104,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_OVERRIDE_LIMITS")]
    MsgEmcAxisOverrideLimits = 10105,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_SET_MAX_POSITION_LIMIT")]
    MsgEmcAxisSetMaxPosLimit = 10106,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_SET_MIN_POSITION_LIMIT")]
    MsgEmcAxisSetMinPosLimit = 10107,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_SET_MAX_VELOCITY")]
    MsgEmcAxisSetMaxVelocity = 10108,
    /// <summary>
    /// 10109 ends the axis block and the next command block starts at 10200, so each hundred holds
    /// one command group.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_AXIS_SET_MAX_ACCELERATION")]
    MsgEmcAxisSetMaxAcceleration = 10109,

    // Trajectory commands.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TRAJ_SET_SCALE")]
    MsgEmcTrajSetScale = 10200,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TRAJ_SET_RAPID_SCALE")]
    MsgEmcTrajSetRapidScale = 10201,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TRAJ_SET_SPINDLE_SCALE")]
    MsgEmcTrajSetSpindleScale = 10202,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TRAJ_SET_FO_ENABLE")]
    MsgEmcTrajSetFoEnable = 10203,
    /// <summary>
    /// The schema abbreviates to SO while the C# name spells out SpindleOverride; FO and FH stay
    /// abbreviated in their C# names.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TRAJ_SET_SO_ENABLE")]
    MsgEmcTrajSetSpindleOverrideEnable = 10204,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TRAJ_SET_FH_ENABLE")]
    MsgEmcTrajSetFhEnable = 10205,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TRAJ_SET_MAX_VELOCITY")]
    MsgEmcTrajSetMaxVelocity = 10206,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TRAJ_SET_MODE")]
    MsgEmcTrajSetMode = 10207,
    /// <summary>
    /// MT_EMC_MOTION_ADAPTIVE has a MOTION schema name but takes 10208 inside the trajectory block.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_MOTION_ADAPTIVE")]
    MsgEmcMotionAdaptive = 10208,

    // Spindle, coolant, I/O and tool commands.
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_SPINDLE_ON")]
    MsgEmcSpindleOn = 10300,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_SPINDLE_OFF")]
    MsgEmcSpindleOff = 10301,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_SPINDLE_BRAKE_ENGAGE")]
    MsgEmcSpindleBrakeEngage = 10302,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_SPINDLE_BRAKE_RELEASE")]
    MsgEmcSpindleBrakeRelease = 10303,
    /// <summary>
    /// Within the 10300 block the tens digit marks the subgroup: 1030x spindle, 1031x coolant,
    /// 1032x outputs and 1033x tool table, so 10312 is the third coolant entry.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_COOLANT_MIST_ON")]
    MsgEmcCoolantMistOn = 10310,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_COOLANT_MIST_OFF")]
    MsgEmcCoolantMistOff = 10311,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_COOLANT_FLOOD_ON")]
    MsgEmcCoolantFloodOn = 10312,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_COOLANT_FLOOD_OFF")]
    MsgEmcCoolantFloodOff = 10313,
    /// <summary>
    /// The schema name says MOTION_SET_AOUT while the C# name says IoSetAnalogOutput; both name
    /// 10320.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_MOTION_SET_AOUT")]
    MsgEmcIoSetAnalogOutput = 10320,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_MOTION_SET_DOUT")]
    MsgEmcIoSetDigitalOutput = 10321,
    /// <summary>
    /// 10330 and 10331 are the highest values in the enum; a new type needs a number that no member
    /// already uses.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TOOL_LOAD_TOOL_TABLE")]
    MsgEmcToolLoadToolTable = 10330,
    [global::ProtoBuf.ProtoEnum(Name = @"MT_EMC_TOOL_SET_TOOL_TABLE")]
    MsgEmcToolSetToolTable = 10331,
  }
}
