/*
 * Declares protobuf-net enums for status, logging and motion-controller messages; each ProtoEnum
 * Name gives the schema name, while the numeric value is what travels on the wire. Several enums
 * define a single member; other numbers can still be held by a cast but have no name.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// RCS status of a command or of the motion controller; -1 until the first status arrives.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"RCS_STATUS")]
  public enum RcsStatus
  {
    /// <summary>
    /// As a negative int32, -1 is encoded as a ten-byte varint; no member has value 0, so
    /// default(RcsStatus) is an unnamed 0 rather than UninitializedStatus.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"UNINITIALIZED_STATUS")]
    UninitializedStatus = -1,
    [global::ProtoBuf.ProtoEnum(Name = @"RCS_DONE")]
    RcsDone = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"RCS_EXEC")]
    RcsExec = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"RCS_ERROR")]
    RcsError = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"RCS_RECEIVED")]
    RcsReceived = 4,
  }

  [global::ProtoBuf.ProtoContract(Name = @"StatusType")]
  public enum StatusType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"ENQUEUED")]
    Enqueued = 1,
  }

  /// <summary>
  /// Sole member is 1; default(InterpreterStateType) is 0, which has no name here.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"InterpreterStateType")]
  public enum InterpreterStateType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"INTERP_IDLE")]
    InterpIdle = 1,
  }

  [global::ProtoBuf.ProtoContract(Name = @"Severity")]
  public enum Severity
  {
    [global::ProtoBuf.ProtoEnum(Name = @"S_INFORMATIONAL")]
    SInformational = 1,
  }

  [global::ProtoBuf.ProtoContract(Name = @"OriginType")]
  public enum OriginType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"PROCESS")]
    Process = 10,
  }

  [global::ProtoBuf.ProtoContract(Name = @"OriginDetail")]
  public enum OriginDetail
  {
    [global::ProtoBuf.ProtoEnum(Name = @"UNIX_SIGNAL")]
    UnixSignal = 10,
  }

  [global::ProtoBuf.ProtoContract(Name = @"ServiceType")]
  public enum ServiceType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"ST_LOGGING")]
    StLogging = 1,
  }

  [global::ProtoBuf.ProtoContract(Name = @"ServiceAPI")]
  public enum ServiceAPI
  {
    [global::ProtoBuf.ProtoEnum(Name = @"SA_ZMQ_PROTOBUF")]
    SaZmqProtobuf = 1,
  }

  /// <summary>
  /// Level of a remote log message, from none to all.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"MsgLevel")]
  public enum MsgLevel
  {
    /// <summary>
    /// Members are ordered by verbosity, so a numeric compare works as a filter: Warning (2) &lt;=
    /// Info (3) passes at an info threshold, Debug (4) does not.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MSG_NONE")]
    MsgrttLevelNone = 0,
    [global::ProtoBuf.ProtoEnum(Name = @"MSG_ERR")]
    MsgrttLevelError = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"MSG_WARN")]
    MsgrttLevelWarning = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"MSG_INFO")]
    MsgrttLevelInfo = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"MSG_DBG")]
    MsgrttLevelDebug = 4,
    [global::ProtoBuf.ProtoEnum(Name = @"MSG_ALL")]
    MsgrttLevelAll = 5,
  }

  /// <summary>
  /// Where a remote log message came from: the RTAPI kernel side, a user process, or ULAPI.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"MsgOrigin")]
  public enum MsgOrigin
  {
    /// <summary>
    /// Kernel origin is 0, the default a new LogMessage starts with.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"MSG_KERNEL")]
    MsgOriginLinuxcncRtapi = 0,
    [global::ProtoBuf.ProtoEnum(Name = @"MSG_RTUSER")]
    MsgOriginUserProc = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"MSG_ULAPI")]
    MsgOriginLinuxcncUsr = 2,
  }

  /// <summary>
  /// Motion controller command codes.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"cmd_code_t")]
  public enum CmdCodeT
  {
    /// <summary>
    /// 4000 is above 127, so it takes two varint bytes on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"EMCMOT_ABORT")]
    EmcmotAbort = 4000,
  }

  /// <summary>
  /// Motion controller command results.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"cmd_status_t")]
  public enum CmdStatusT
  {
    /// <summary>
    /// Success is 0, which is also default(CmdStatusT).
    /// </summary>
    [global::ProtoBuf.ProtoEnum(Name = @"EMCMOT_COMMAND_OK")]
    EmcmotCommandOk = 0,
  }
}
