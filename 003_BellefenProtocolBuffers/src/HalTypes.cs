namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// Type of a HAL value. The HAL types keep their HAL numbers; the MtHalrcommand names are the
  /// spelling the remote-component code uses for the same values.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"ValueType")]
  public enum ValueType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_BIT")]
    HalBit = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_FLOAT")]
    MtHalrcommandValueFloat = 2,
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_S32")]
    MtHalrcommandValueS32 = 3,
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_U32")]
    MtHalrcommandValueU32 = 4,
    [global::ProtoBuf.ProtoEnum(Name = @"VT_BYTE")]
    VT_BYTE = 6,

    MtHalrcommandValueBit = HalBit,
  }

  /// <summary>
  /// HAL pin direction, with HAL's flag values: IO is IN | OUT.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"HalPinDirection")]
  public enum HalPinDirection
  {
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_IN")]
    HalIn = 16,
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_OUT")]
    MtHalrcommandPinOut = 32,
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_IO")]
    MtHalrcommandPinIo = 48,

    MtHalrcommandPinIn = HalIn,
  }

  /// <summary>
  /// HAL parameter direction, with HAL's flag values.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"HalParamDirection")]
  public enum HalParamDirection
  {
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_RO")]
    HalRo = 64,
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_RW")]
    MtHalrcommandParamRw = 192,

    MtHalrcommandParamRo = HalRo,
  }

  /// <summary>
  /// Kind of a HAL function.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"HalFunctType")]
  public enum HalFunctType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"FS_LEGACY_THREADFUNC")]
    FsLegacyThreadfunc = 0,
    [global::ProtoBuf.ProtoEnum(Name = @"FS_XTHREADFUNC")]
    MtHalrcommandThreadXthread = 1,
    [global::ProtoBuf.ProtoEnum(Name = @"FS_USERLAND")]
    MtHalrcommandThreadUserland = 2,

    MtHalrcommandThreadLegacy = FsLegacyThreadfunc,
  }

  /// <summary>
  /// Kind of a HAL object a group member refers to.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"ObjectType")]
  public enum ObjectType
  {
    [global::ProtoBuf.ProtoEnum(Name = @"HAL_OBJECT_INVALID")]
    HalObjectInvalid = 0,
  }
}
