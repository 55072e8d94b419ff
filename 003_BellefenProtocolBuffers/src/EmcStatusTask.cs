/*
 * Carries the task part of a status update as a protobuf-net message in which every member is
 * optional. Each member is backed by a nullable field and written only when ShouldSerializeX finds
 * it assigned. The getters fill any gaps with defaults, so a receiver applying a partial update
 * has to test ShouldSerializeX for each field rather than copy every property.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// Task half of the controller status; only the fields that changed are sent.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcStatusTask : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Numbering starts at 2 and no member here takes field 1, so a field 1 arriving on the wire
    /// goes to the extension data.
    /// </summary>
    private EmcTaskExecStateType? __pbn__ExecState;
    [global::ProtoBuf.ProtoMember(2, Name = @"exec_state")]
    [global::System.ComponentModel.DefaultValue(EmcTaskExecStateType.EmcTaskExecError)]
    public EmcTaskExecStateType ExecState
    {
      // An absent exec_state reads as EmcTaskExecError rather than a neutral value, so code that
      // only reads ExecState would see an error for every update that leaves the field out.
      get => __pbn__ExecState ?? EmcTaskExecStateType.EmcTaskExecError;
      set => __pbn__ExecState = value;
    }
    public bool ShouldSerializeExecState() => __pbn__ExecState != null;
    public void ResetExecState() => __pbn__ExecState = null;

    private string __pbn__File;
    [global::ProtoBuf.ProtoMember(3, Name = @"file")]
    [global::System.ComponentModel.DefaultValue("")]
    public string File
    {
      get => __pbn__File ?? "";
      set => __pbn__File = value;
    }
    public bool ShouldSerializeFile() => __pbn__File != null;
    public void ResetFile() => __pbn__File = null;

    /// <summary>
    /// Booleans read false when absent, the same as an explicit false; ShouldSerializeInputTimeout
    /// is the only way to tell the two apart.
    /// </summary>
    private bool? __pbn__InputTimeout;
    [global::ProtoBuf.ProtoMember(4, Name = @"input_timeout")]
    public bool InputTimeout
    {
      get => __pbn__InputTimeout ?? default(bool);
      set => __pbn__InputTimeout = value;
    }
    public bool ShouldSerializeInputTimeout() => __pbn__InputTimeout != null;
    public void ResetInputTimeout() => __pbn__InputTimeout = null;

    private bool? __pbn__OptionalStop;
    [global::ProtoBuf.ProtoMember(5, Name = @"optional_stop")]
    public bool OptionalStop
    {
      get => __pbn__OptionalStop ?? default(bool);
      set => __pbn__OptionalStop = value;
    }
    public bool ShouldSerializeOptionalStop() => __pbn__OptionalStop != null;
    public void ResetOptionalStop() => __pbn__OptionalStop = null;

    /// <summary>
    /// ReadLine and TotalLines read 0 when absent, so a partial update that carries only read_line
    /// must be paired with the last total_lines received, not with the getter's 0.
    /// </summary>
    private int? __pbn__ReadLine;
    [global::ProtoBuf.ProtoMember(6, Name = @"read_line")]
    public int ReadLine
    {
      get => __pbn__ReadLine ?? default(int);
      set => __pbn__ReadLine = value;
    }
    public bool ShouldSerializeReadLine() => __pbn__ReadLine != null;
    public void ResetReadLine() => __pbn__ReadLine = null;

    private EmcTaskModeType? __pbn__TaskMode;
    [global::ProtoBuf.ProtoMember(7, Name = @"task_mode")]
    [global::System.ComponentModel.DefaultValue(EmcTaskModeType.EmcTaskModeManual)]
    public EmcTaskModeType TaskMode
    {
      get => __pbn__TaskMode ?? EmcTaskModeType.EmcTaskModeManual;
      set => __pbn__TaskMode = value;
    }
    public bool ShouldSerializeTaskMode() => __pbn__TaskMode != null;
    public void ResetTaskMode() => __pbn__TaskMode = null;

    /// <summary>
    /// task_paused is an int, not a bool, and reads 0 when unset.
    /// </summary>
    private int? __pbn__TaskPaused;
    [global::ProtoBuf.ProtoMember(8, Name = @"task_paused")]
    public int TaskPaused
    {
      get => __pbn__TaskPaused ?? default(int);
      set => __pbn__TaskPaused = value;
    }
    public bool ShouldSerializeTaskPaused() => __pbn__TaskPaused != null;
    public void ResetTaskPaused() => __pbn__TaskPaused = null;

    private EmcTaskStateType? __pbn__TaskState;
    [global::ProtoBuf.ProtoMember(9, Name = @"task_state")]
    [global::System.ComponentModel.DefaultValue(EmcTaskStateType.EmcTaskStateEstop)]
    public EmcTaskStateType TaskState
    {
      // An absent task_state reads as EmcTaskStateEstop.
      get => __pbn__TaskState ?? EmcTaskStateType.EmcTaskStateEstop;
      set => __pbn__TaskState = value;
    }
    public bool ShouldSerializeTaskState() => __pbn__TaskState != null;
    public void ResetTaskState() => __pbn__TaskState = null;

    private int? __pbn__TotalLines;
    [global::ProtoBuf.ProtoMember(10, Name = @"total_lines")]
    public int TotalLines
    {
      get => __pbn__TotalLines ?? default(int);
      set => __pbn__TotalLines = value;
    }
    public bool ShouldSerializeTotalLines() => __pbn__TotalLines != null;
    public void ResetTotalLines() => __pbn__TotalLines = null;
  }
}
