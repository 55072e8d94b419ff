/*
 * Holds the optional arguments of one controller command as protobuf-net members. Each member has
 * a nullable backing field, so a value set to zero, false or empty can be told apart from one
 * never set. The serializer calls each ShouldSerializeX to decide whether to write field X, so
 * only the assigned fields go on the wire, and ResetX undoes an assignment. Reading a property
 * never shows whether it was set, because an unset field reads as its default.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// Arguments of a task command; each command sets only the fields it needs.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcCommandParameters : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Holds fields read from the wire that this class has no member for, so protobuf-net can write
    /// them back out when the message is serialized again.
    /// </summary>
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    private uint? __pbn__Index;
    [global::ProtoBuf.ProtoMember(1, Name = @"index")]
    public uint Index
    {
      // Example: after Index = 0 the backing field holds 0, ShouldSerializeIndex returns true and
      // field 1 is written with 0; after ResetIndex it holds null, the field is omitted, and the
      // getter still returns 0.
      get => __pbn__Index ?? default(uint);
      set => __pbn__Index = value;
    }
    public bool ShouldSerializeIndex() => __pbn__Index != null;
    public void ResetIndex() => __pbn__Index = null;

    private uint? __pbn__DebugLevel;
    [global::ProtoBuf.ProtoMember(2, Name = @"debug_level")]
    public uint DebugLevel
    {
      get => __pbn__DebugLevel ?? default(uint);
      set => __pbn__DebugLevel = value;
    }
    public bool ShouldSerializeDebugLevel() => __pbn__DebugLevel != null;
    public void ResetDebugLevel() => __pbn__DebugLevel = null;

    private int? __pbn__LineNumber;
    [global::ProtoBuf.ProtoMember(3, Name = @"line_number")]
    public int LineNumber
    {
      get => __pbn__LineNumber ?? default(int);
      set => __pbn__LineNumber = value;
    }
    public bool ShouldSerializeLineNumber() => __pbn__LineNumber != null;
    public void ResetLineNumber() => __pbn__LineNumber = null;

    private double? __pbn__Scale;
    [global::ProtoBuf.ProtoMember(4, Name = @"scale")]
    public double Scale
    {
      get => __pbn__Scale ?? default(double);
      set => __pbn__Scale = value;
    }
    public bool ShouldSerializeScale() => __pbn__Scale != null;
    public void ResetScale() => __pbn__Scale = null;

    private double? __pbn__Velocity;
    [global::ProtoBuf.ProtoMember(5, Name = @"velocity")]
    public double Velocity
    {
      get => __pbn__Velocity ?? default(double);
      set => __pbn__Velocity = value;
    }
    public bool ShouldSerializeVelocity() => __pbn__Velocity != null;
    public void ResetVelocity() => __pbn__Velocity = null;

    private double? __pbn__Distance;
    [global::ProtoBuf.ProtoMember(6, Name = @"distance")]
    public double Distance
    {
      get => __pbn__Distance ?? default(double);
      set => __pbn__Distance = value;
    }
    public bool ShouldSerializeDistance() => __pbn__Distance != null;
    public void ResetDistance() => __pbn__Distance = null;

    private double? __pbn__Value;
    [global::ProtoBuf.ProtoMember(7, Name = @"value")]
    public double Value
    {
      get => __pbn__Value ?? default(double);
      set => __pbn__Value = value;
    }
    public bool ShouldSerializeValue() => __pbn__Value != null;
    public void ResetValue() => __pbn__Value = null;

    /// <summary>
    /// Enable = false is still sent as field 8 with the value false, which a receiver can tell
    /// apart from an absent field.
    /// </summary>
    private bool? __pbn__Enable;
    [global::ProtoBuf.ProtoMember(8, Name = @"enable")]
    public bool Enable
    {
      get => __pbn__Enable ?? default(bool);
      set => __pbn__Enable = value;
    }
    public bool ShouldSerializeEnable() => __pbn__Enable != null;
    public void ResetEnable() => __pbn__Enable = null;

    private string __pbn__Command;
    [global::ProtoBuf.ProtoMember(9, Name = @"command")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Command
    {
      // An unset Command reads as an empty string, never null; assigning null has the same effect
      // as ResetCommand.
      get => __pbn__Command ?? "";
      set => __pbn__Command = value;
    }
    public bool ShouldSerializeCommand() => __pbn__Command != null;
    public void ResetCommand() => __pbn__Command = null;

    private string __pbn__Path;
    [global::ProtoBuf.ProtoMember(10, Name = @"path")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Path
    {
      get => __pbn__Path ?? "";
      set => __pbn__Path = value;
    }
    public bool ShouldSerializePath() => __pbn__Path != null;
    public void ResetPath() => __pbn__Path = null;

    private EmcTaskModeType? __pbn__TaskMode;
    /// <summary>
    /// The enum fields are numbered from 100, apart from the scalar block 1–10, and fall back to
    /// the DefaultValue given, so an absent task_mode reads as EmcTaskModeManual.
    /// </summary>
    [global::ProtoBuf.ProtoMember(100, Name = @"task_mode")]
    [global::System.ComponentModel.DefaultValue(EmcTaskModeType.EmcTaskModeManual)]
    public EmcTaskModeType TaskMode
    {
      get => __pbn__TaskMode ?? EmcTaskModeType.EmcTaskModeManual;
      set => __pbn__TaskMode = value;
    }
    public bool ShouldSerializeTaskMode() => __pbn__TaskMode != null;
    public void ResetTaskMode() => __pbn__TaskMode = null;

    private EmcTaskStateType? __pbn__TaskState;
    [global::ProtoBuf.ProtoMember(101, Name = @"task_state")]
    [global::System.ComponentModel.DefaultValue(EmcTaskStateType.EmcTaskStateEstop)]
    public EmcTaskStateType TaskState
    {
      // A command without task_state reads as EmcTaskStateEstop, so check ShouldSerializeTaskState
      // before treating the value as requested.
      get => __pbn__TaskState ?? EmcTaskStateType.EmcTaskStateEstop;
      set => __pbn__TaskState = value;
    }
    public bool ShouldSerializeTaskState() => __pbn__TaskState != null;
    public void ResetTaskState() => __pbn__TaskState = null;

    private EmcTrajectoryModeType? __pbn__TrajMode;
    [global::ProtoBuf.ProtoMember(102, Name = @"traj_mode")]
    [global::System.ComponentModel.DefaultValue(EmcTrajectoryModeType.EmcTrajModeFree)]
    public EmcTrajectoryModeType TrajMode
    {
      get => __pbn__TrajMode ?? EmcTrajectoryModeType.EmcTrajModeFree;
      set => __pbn__TrajMode = value;
    }
    public bool ShouldSerializeTrajMode() => __pbn__TrajMode != null;
    public void ResetTrajMode() => __pbn__TrajMode = null;

    /// <summary>
    /// Repeated field 105 has no setter and starts as an empty list: callers add entries to it, an
    /// empty list writes nothing, and fields 103 and 104 are not declared in this class.
    /// </summary>
    [global::ProtoBuf.ProtoMember(105, Name = @"tool_table")]
    public global::System.Collections.Generic.List<EmcToolData> ToolTables { get; } = new global::System.Collections.Generic.List<EmcToolData>();
  }
}
