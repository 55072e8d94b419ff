/*
 * Carries the interpreter part of a status update as a protobuf-net message. Scalar fields use
 * nullable backing plus ShouldSerializeX, so only assigned values are written. The G code, M code
 * and setting lists are repeated fields that fill from the wire.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// Interpreter half of the controller status. Active G and M codes come as (index, value)
  /// pairs; only the changed ones are sent.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcStatusInterp : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    private string __pbn__Command;
    [global::ProtoBuf.ProtoMember(1, Name = @"command")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Command
    {
      get => __pbn__Command ?? "";
      set => __pbn__Command = value;
    }
    public bool ShouldSerializeCommand() => __pbn__Command != null;
    public void ResetCommand() => __pbn__Command = null;

    /// <summary>
    /// The list has no setter and starts empty, so an update without G codes leaves it empty rather
    /// than null, and Mcodes and Settings behave the same way.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, Name = @"gcodes")]
    public global::System.Collections.Generic.List<EmcStatusGCode> Gcodes { get; } = new global::System.Collections.Generic.List<EmcStatusGCode>();

    private EmcInterpStateType? __pbn__InterpState;
    [global::ProtoBuf.ProtoMember(3, Name = @"interp_state")]
    [global::System.ComponentModel.DefaultValue(EmcInterpStateType.EmcInterpIdle)]
    public EmcInterpStateType InterpState
    {
      // An absent interp_state reads as EmcInterpIdle, so code that merges an incremental update
      // must test ShouldSerializeInterpState first; otherwise it would overwrite the known state
      // with idle.
      get => __pbn__InterpState ?? EmcInterpStateType.EmcInterpIdle;
      set => __pbn__InterpState = value;
    }
    public bool ShouldSerializeInterpState() => __pbn__InterpState != null;
    public void ResetInterpState() => __pbn__InterpState = null;

    private EmcInterpExitCodeType? __pbn__InterpreterErrcode;
    [global::ProtoBuf.ProtoMember(4, Name = @"interpreter_errcode")]
    [global::System.ComponentModel.DefaultValue(EmcInterpExitCodeType.EmcInterpDefaultOk)]
    public EmcInterpExitCodeType InterpreterErrcode
    {
      // In the same way, an absent error code reads as EmcInterpDefaultOk.
      get => __pbn__InterpreterErrcode ?? EmcInterpExitCodeType.EmcInterpDefaultOk;
      set => __pbn__InterpreterErrcode = value;
    }
    public bool ShouldSerializeInterpreterErrcode() => __pbn__InterpreterErrcode != null;
    public void ResetInterpreterErrcode() => __pbn__InterpreterErrcode = null;

    [global::ProtoBuf.ProtoMember(5, Name = @"mcodes")]
    public global::System.Collections.Generic.List<EmcStatusMCode> Mcodes { get; } = new global::System.Collections.Generic.List<EmcStatusMCode>();

    [global::ProtoBuf.ProtoMember(6, Name = @"settings")]
    public global::System.Collections.Generic.List<EmcStatusSetting> Settings { get; } = new global::System.Collections.Generic.List<EmcStatusSetting>();

    private EmcCanonUnitsType? __pbn__ProgramUnits;
    [global::ProtoBuf.ProtoMember(7, Name = @"program_units")]
    [global::System.ComponentModel.DefaultValue(EmcCanonUnitsType.CANON_UNITS_INCHES)]
    public EmcCanonUnitsType ProgramUnits
    {
      // An absent program_units reads as CANON_UNITS_INCHES, so a millimetre setting would be lost
      // if a partial update were copied without checking ShouldSerializeProgramUnits.
      get => __pbn__ProgramUnits ?? EmcCanonUnitsType.CANON_UNITS_INCHES;
      set => __pbn__ProgramUnits = value;
    }
    public bool ShouldSerializeProgramUnits() => __pbn__ProgramUnits != null;
    public void ResetProgramUnits() => __pbn__ProgramUnits = null;
  }
}
