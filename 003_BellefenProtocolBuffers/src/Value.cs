/*
 * Wraps a required type tag and an optional byte payload for protobuf-net.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// A typed value; the type is required, so it is always written.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class Value : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Defaults to HalBit and, being required, is written even when left at that default.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, Name = @"type", IsRequired = true)]
    public ValueType Type { get; set; } = ValueType.HalBit;

    /// <summary>
    /// Null means absent; an empty array is non-null, so ShouldSerializeVBytes returns true and a
    /// zero-length field 120 is written.
    /// </summary>
    private byte[] __pbn__VBytes;
    [global::ProtoBuf.ProtoMember(120, Name = @"v_bytes")]
    public byte[] VBytes
    {
      get => __pbn__VBytes;
      set => __pbn__VBytes = value;
    }
    public bool ShouldSerializeVBytes() => __pbn__VBytes != null;
    public void ResetVBytes() => __pbn__VBytes = null;
  }
}
