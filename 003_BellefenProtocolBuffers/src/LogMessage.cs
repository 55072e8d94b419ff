/*
 * Defines the protobuf-net contract for one remote log entry, with five fields numbered 10 to 50
 * in steps of ten; each is marked IsRequired, so the serializer writes it even when it holds its
 * default.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// One entry of the remote log; every field is required.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class LogMessage : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Starts at the zero enum member, so a new message reports kernel origin and, below, level
    /// none until set.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, Name = @"origin", IsRequired = true)]
    public MsgOrigin Origin { get; set; } = MsgOrigin.MsgOriginLinuxcncRtapi;

    [global::ProtoBuf.ProtoMember(20, Name = @"pid", IsRequired = true)]
    public int Pid { get; set; }

    [global::ProtoBuf.ProtoMember(30, Name = @"level", IsRequired = true)]
    public MsgLevel Level { get; set; } = MsgLevel.MsgrttLevelNone;

    [global::ProtoBuf.ProtoMember(40, Name = @"tag", IsRequired = true)]
    public string Tag { get; set; }

    [global::ProtoBuf.ProtoMember(50, Name = @"text", IsRequired = true)]
    public string Text { get; set; }
  }
}
