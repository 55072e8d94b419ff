/*
 * Declares protobuf-net message contracts whose properties map to numbered protocol buffer fields.
 * Component and Group hold repeated child lists, Member can carry a nested Signal, Pin or Param,
 * and Ring, ProtocolParameters and Vtable are flat records of scalars. Most scalar properties keep
 * a nullable backing field so that an unset value stays distinct from one assigned the default:
 * the getter folds null to the default, ShouldSerializeX reports whether a value was assigned, and
 * ResetX returns the field to unset. protobuf-net finds the ShouldSerialize methods by naming
 * convention and writes a field only when its method returns true, so a zero or empty string that
 * was set on purpose is still sent. Every class implements IExtensible, which keeps fields read
 * from the wire under numbers not declared here so they can be written back out.
 */
namespace Bellefen.ProtocolBuffers
{
  [global::ProtoBuf.ProtoContract()]
  public class Component : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Starts null; Extensible.GetExtensionObject creates the store only when protobuf-net asks
    /// with createIfMissing true, such as when it reads a field number this class does not declare.
    /// </summary>
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Readonly and created eagerly, so Pins is never null and the list object is never replaced;
    /// protobuf-net appends decoded elements to it, so callers add or clear items rather than
    /// assign a new list. Repeated fields have no ShouldSerialize pair: an empty list writes
    /// nothing.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Pin> _pin = new global::System.Collections.Generic.List<Pin>();
    /// <summary>
    /// Field numbers, not declaration order, identify data on the wire, so these lists are numbered
    /// 16, 17 and 19 even though they are declared before the scalar fields 1 to 15; 18 is used by
    /// NoCreate further down.
    /// </summary>
    [global::ProtoBuf.ProtoMember(16, Name = @"pin")]
    public global::System.Collections.Generic.List<Pin> Pins => _pin;

    private readonly global::System.Collections.Generic.List<Param> _param = new global::System.Collections.Generic.List<Param>();
    [global::ProtoBuf.ProtoMember(17, Name = @"param")]
    public global::System.Collections.Generic.List<Param> Params => _param;

    private readonly global::System.Collections.Generic.List<Function> _funct = new global::System.Collections.Generic.List<Function>();
    [global::ProtoBuf.ProtoMember(19, Name = @"funct")]
    public global::System.Collections.Generic.List<Function> Functs => _funct;

    /// <summary>
    /// Null means never assigned. Assigning null through the setter also returns the field to
    /// unset, because the setter writes straight to this backing field.
    /// </summary>
    private string __pbn__Name;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string Name
    {
      // Reading never returns null: unset yields an empty string, so callers need no null check,
      // but the result cannot tell unset from "" and ShouldSerializeName has to be used for that.
      get => __pbn__Name ?? "";
      set => __pbn__Name = value;
    }
    /// <summary>
    /// Returns true after any assignment except null, so Name = "" still writes field 1 as a
    /// zero-length string.
    /// </summary>
    public bool ShouldSerializeName() => __pbn__Name != null;
    /// <summary>
    /// Clears the value so the field is left out of the next write and the getter falls back to ""
    /// again.
    /// </summary>
    public void ResetName() => __pbn__Name = null;

    /// <summary>
    /// Held as uint? rather than uint so a zero assigned on purpose is still sent: Ninst = 0 makes
    /// ShouldSerializeNinst true and writes the tag followed by four zero bytes.
    /// </summary>
    private uint? __pbn__Ninst;
    /// <summary>
    /// FixedSize makes this a fixed32 field, always four bytes whatever the magnitude, where a
    /// default varint would use one byte for values below 128. The peer's schema has to declare the
    /// same encoding for the value to be read back correctly.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"ninst", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint Ninst
    {
      get => __pbn__Ninst ?? default(uint);
      set => __pbn__Ninst = value;
    }
    public bool ShouldSerializeNinst() => __pbn__Ninst != null;
    public void ResetNinst() => __pbn__Ninst = null;

    /// <summary>
    /// For a signed int, FixedSize means sfixed32, so a negative value takes four bytes instead of
    /// the ten a plain varint int32 needs; for example -1 is written as FF FF FF FF.
    /// </summary>
    private int? __pbn__CompId;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"comp_id", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int CompId
    {
      get => __pbn__CompId ?? default(int);
      set => __pbn__CompId = value;
    }
    public bool ShouldSerializeCompId() => __pbn__CompId != null;
    public void ResetCompId() => __pbn__CompId = null;

    /// <summary>
    /// Same unset/default pattern as Ninst: unset reads as 0, and only ShouldSerializeType tells
    /// that apart from an assigned 0.
    /// </summary>
    private uint? __pbn__Type;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"type", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint Type
    {
      get => __pbn__Type ?? default(uint);
      set => __pbn__Type = value;
    }
    public bool ShouldSerializeType() => __pbn__Type != null;
    public void ResetType() => __pbn__Type = null;

    private uint? __pbn__State;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"state", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint State
    {
      get => __pbn__State ?? default(uint);
      set => __pbn__State = value;
    }
    public bool ShouldSerializeState() => __pbn__State != null;
    public void ResetState() => __pbn__State = null;

    /// <summary>
    /// The three last_* fields, numbered 7 to 9, share one layout, four unsigned bytes each; they
    /// differ only in field number.
    /// </summary>
    private uint? __pbn__LastUpdate;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"last_update", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint LastUpdate
    {
      get => __pbn__LastUpdate ?? default(uint);
      set => __pbn__LastUpdate = value;
    }
    public bool ShouldSerializeLastUpdate() => __pbn__LastUpdate != null;
    public void ResetLastUpdate() => __pbn__LastUpdate = null;

    private uint? __pbn__LastBound;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"last_bound", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint LastBound
    {
      get => __pbn__LastBound ?? default(uint);
      set => __pbn__LastBound = value;
    }
    public bool ShouldSerializeLastBound() => __pbn__LastBound != null;
    public void ResetLastBound() => __pbn__LastBound = null;

    private uint? __pbn__LastUnbound;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"last_unbound", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint LastUnbound
    {
      get => __pbn__LastUnbound ?? default(uint);
      set => __pbn__LastUnbound = value;
    }
    public bool ShouldSerializeLastUnbound() => __pbn__LastUnbound != null;
    public void ResetLastUnbound() => __pbn__LastUnbound = null;

    /// <summary>
    /// Unsigned fixed32 like the fields above; an unset value reads as 0.
    /// </summary>
    private uint? __pbn__Pid;
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"pid", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint Pid
    {
      get => __pbn__Pid ?? default(uint);
      set => __pbn__Pid = value;
    }
    public bool ShouldSerializePid() => __pbn__Pid != null;
    public void ResetPid() => __pbn__Pid = null;

    /// <summary>
    /// Same string pattern as Name: null means unset, the getter returns "" in that case, and
    /// ShouldSerializeArgs tracks whether the field is sent.
    /// </summary>
    private string __pbn__Args;
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"args", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string Args
    {
      get => __pbn__Args ?? "";
      set => __pbn__Args = value;
    }
    public bool ShouldSerializeArgs() => __pbn__Args != null;
    public void ResetArgs() => __pbn__Args = null;

    /// <summary>
    /// Signed sfixed32, so negative values keep the four-byte size; an unset value reads as 0.
    /// </summary>
    private int? __pbn__Timer;
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"timer", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Timer
    {
      get => __pbn__Timer ?? default(int);
      set => __pbn__Timer = value;
    }
    public bool ShouldSerializeTimer() => __pbn__Timer != null;
    public void ResetTimer() => __pbn__Timer = null;

    /// <summary>
    /// Field numbers 14 and 15 in this class; Member and Group number their own userarg fields
    /// differently, since each message has its own numbering.
    /// </summary>
    private int? __pbn__Userarg1;
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"userarg1", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Userarg1
    {
      get => __pbn__Userarg1 ?? default(int);
      set => __pbn__Userarg1 = value;
    }
    public bool ShouldSerializeUserarg1() => __pbn__Userarg1 != null;
    public void ResetUserarg1() => __pbn__Userarg1 = null;

    private int? __pbn__Userarg2;
    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = @"userarg2", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Userarg2
    {
      get => __pbn__Userarg2 ?? default(int);
      set => __pbn__Userarg2 = value;
    }
    public bool ShouldSerializeUserarg2() => __pbn__Userarg2 != null;
    public void ResetUserarg2() => __pbn__Userarg2 = null;

    /// <summary>
    /// A bool with DataFormat.Default is a one-byte varint, 0 or 1. The bool? backing keeps
    /// NoCreate = false apart from never set, so false is still sent once assigned.
    /// </summary>
    private bool? __pbn__NoCreate;
    [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name = @"no_create", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool NoCreate
    {
      // An unset value reads as false, the same as an explicit false; ShouldSerializeNoCreate is
      // the only way to tell them apart.
      get => __pbn__NoCreate ?? default(bool);
      set => __pbn__NoCreate = value;
    }
    public bool ShouldSerializeNoCreate() => __pbn__NoCreate != null;
    public void ResetNoCreate() => __pbn__NoCreate = null;
  }

  /// <summary>
  /// Flat message with scalar fields numbered 1 to 13 and no lists or nested messages; every field
  /// follows the same nullable-backing pattern as Component.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class Ring : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    private string __pbn__Name;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string Name
    {
      get => __pbn__Name ?? "";
      set => __pbn__Name = value;
    }
    public bool ShouldSerializeName() => __pbn__Name != null;
    public void ResetName() => __pbn__Name = null;

    /// <summary>
    /// Unsigned fixed32: always four bytes on the wire, and 0 when unset.
    /// </summary>
    private uint? __pbn__Handle;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"handle", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint Handle
    {
      get => __pbn__Handle ?? default(uint);
      set => __pbn__Handle = value;
    }
    public bool ShouldSerializeHandle() => __pbn__Handle != null;
    public void ResetHandle() => __pbn__Handle = null;

    private int? __pbn__Owner;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"owner", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Owner
    {
      get => __pbn__Owner ?? default(int);
      set => __pbn__Owner = value;
    }
    public bool ShouldSerializeOwner() => __pbn__Owner != null;
    public void ResetOwner() => __pbn__Owner = null;

    /// <summary>
    /// The four bool fields, numbered 4 to 7, each use a one-byte varint and a bool? backing, so
    /// false is sent only after it has been assigned.
    /// </summary>
    private bool? __pbn__Stream;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"stream", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool Stream
    {
      get => __pbn__Stream ?? default(bool);
      set => __pbn__Stream = value;
    }
    public bool ShouldSerializeStream() => __pbn__Stream != null;
    public void ResetStream() => __pbn__Stream = null;

    private bool? __pbn__Wmutex;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"wmutex", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool Wmutex
    {
      get => __pbn__Wmutex ?? default(bool);
      set => __pbn__Wmutex = value;
    }
    public bool ShouldSerializeWmutex() => __pbn__Wmutex != null;
    public void ResetWmutex() => __pbn__Wmutex = null;

    private bool? __pbn__Rmutex;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"rmutex", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool Rmutex
    {
      get => __pbn__Rmutex ?? default(bool);
      set => __pbn__Rmutex = value;
    }
    public bool ShouldSerializeRmutex() => __pbn__Rmutex != null;
    public void ResetRmutex() => __pbn__Rmutex = null;

    private bool? __pbn__RtapiShm;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"rtapi_shm", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool RtapiShm
    {
      get => __pbn__RtapiShm ?? default(bool);
      set => __pbn__RtapiShm = value;
    }
    public bool ShouldSerializeRtapiShm() => __pbn__RtapiShm != null;
    public void ResetRtapiShm() => __pbn__RtapiShm = null;

    /// <summary>
    /// Reader and Writer are signed sfixed32 fields, so a negative value such as -1 stays four
    /// bytes rather than growing to ten.
    /// </summary>
    private int? __pbn__Reader;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"reader", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Reader
    {
      get => __pbn__Reader ?? default(int);
      set => __pbn__Reader = value;
    }
    public bool ShouldSerializeReader() => __pbn__Reader != null;
    public void ResetReader() => __pbn__Reader = null;

    private int? __pbn__Writer;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"writer", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Writer
    {
      get => __pbn__Writer ?? default(int);
      set => __pbn__Writer = value;
    }
    public bool ShouldSerializeWriter() => __pbn__Writer != null;
    public void ResetWriter() => __pbn__Writer = null;

    /// <summary>
    /// Signed sfixed32 like the fields around it; an unset value reads as 0, and nothing here
    /// checks the range of what is assigned.
    /// </summary>
    private int? __pbn__TotalSize;
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"total_size", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int TotalSize
    {
      get => __pbn__TotalSize ?? default(int);
      set => __pbn__TotalSize = value;
    }
    public bool ShouldSerializeTotalSize() => __pbn__TotalSize != null;
    public void ResetTotalSize() => __pbn__TotalSize = null;

    private int? __pbn__Scratchpad;
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"scratchpad", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Scratchpad
    {
      get => __pbn__Scratchpad ?? default(int);
      set => __pbn__Scratchpad = value;
    }
    public bool ShouldSerializeScratchpad() => __pbn__Scratchpad != null;
    public void ResetScratchpad() => __pbn__Scratchpad = null;

    /// <summary>
    /// Signed sfixed32 holding whatever int value is assigned; an unset value reads as 0, and
    /// ShouldSerializeRingShmkey separates that from an explicit 0.
    /// </summary>
    private int? __pbn__RingShmkey;
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"ring_shmkey", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int RingShmkey
    {
      get => __pbn__RingShmkey ?? default(int);
      set => __pbn__RingShmkey = value;
    }
    public bool ShouldSerializeRingShmkey() => __pbn__RingShmkey != null;
    public void ResetRingShmkey() => __pbn__RingShmkey = null;

    /// <summary>
    /// Unsigned fixed32 and the highest field number in Ring; an unset value reads as 0.
    /// </summary>
    private uint? __pbn__Encodings;
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = @"encodings", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint Encodings
    {
      get => __pbn__Encodings ?? default(uint);
      set => __pbn__Encodings = value;
    }
    public bool ShouldSerializeEncodings() => __pbn__Encodings != null;
    public void ResetEncodings() => __pbn__Encodings = null;
  }

  /// <summary>
  /// A message that pairs a type tag with optional nested Signal, Pin and Param messages, which use
  /// plain auto-properties instead of the nullable-backing pattern.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class Member : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Unset reads as ObjectType.HalObjectInvalid, the same value named in the DefaultValue
    /// attribute; DataFormat.Default writes an enum as a varint of its numeric value.
    /// </summary>
    private global::Bellefen.ProtocolBuffers.ObjectType? __pbn__Mtype;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"mtype", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(ObjectType.HalObjectInvalid)]
    public global::Bellefen.ProtocolBuffers.ObjectType Mtype
    {
      get => __pbn__Mtype ?? ObjectType.HalObjectInvalid;
      set => __pbn__Mtype = value;
    }
    public bool ShouldSerializeMtype() => __pbn__Mtype != null;
    public void ResetMtype() => __pbn__Mtype = null;

    private int? __pbn__Userarg1;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"userarg1", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Userarg1
    {
      get => __pbn__Userarg1 ?? default(int);
      set => __pbn__Userarg1 = value;
    }
    public bool ShouldSerializeUserarg1() => __pbn__Userarg1 != null;
    public void ResetUserarg1() => __pbn__Userarg1 = null;

    /// <summary>
    /// A double with DataFormat.Default is written as an eight-byte IEEE 754 value. An unset value
    /// reads as 0.0, the same as an assigned 0.0 except through ShouldSerializeEpsilon.
    /// </summary>
    private double? __pbn__Epsilon;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"epsilon", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public double Epsilon
    {
      get => __pbn__Epsilon ?? default(double);
      set => __pbn__Epsilon = value;
    }
    public bool ShouldSerializeEpsilon() => __pbn__Epsilon != null;
    public void ResetEpsilon() => __pbn__Epsilon = null;

    /// <summary>
    /// Nested messages need no ShouldSerialize method: a null reference is not written, and a
    /// non-null one is written as a length-prefixed sub-message even if all its own fields are
    /// unset. When field 4 is absent on read this stays null, so callers must check before use.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"signal", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Signal Signal { get; set; }

    /// <summary>
    /// Same string pattern as the Name properties: the getter never returns null, and
    /// ShouldSerializeGroupname tells whether a value was set.
    /// </summary>
    private string __pbn__Groupname;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"groupname", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string Groupname
    {
      get => __pbn__Groupname ?? "";
      set => __pbn__Groupname = value;
    }
    public bool ShouldSerializeGroupname() => __pbn__Groupname != null;
    public void ResetGroupname() => __pbn__Groupname = null;

    /// <summary>
    /// Unsigned fixed32 field 6; an unset value reads as 0.
    /// </summary>
    private uint? __pbn__Handle;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"handle", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint Handle
    {
      get => __pbn__Handle ?? default(uint);
      set => __pbn__Handle = value;
    }
    public bool ShouldSerializeHandle() => __pbn__Handle != null;
    public void ResetHandle() => __pbn__Handle = null;

    /// <summary>
    /// The same Pin and Param types that Component keeps in lists, held here as single optional
    /// references; each is set independently, and setting one leaves Signal and the other
    /// unchanged.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"pin", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Pin Pin { get; set; }

    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"param", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Param Param { get; set; }
  }

  /// <summary>
  /// A named collection of Member entries, plus scalar fields that follow the nullable-backing
  /// pattern.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class Group : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Readonly and never null, like Component's lists; decoded members are appended to this list,
    /// and the repeated field 7 is written only when it holds at least one entry.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Member> _member = new global::System.Collections.Generic.List<Member>();
    /// <summary>
    /// Numbered 7 although it is declared first; protobuf-net orders fields by number, not
    /// declaration order.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, Name = @"member")]
    public global::System.Collections.Generic.List<Member> Members => _member;

    private string __pbn__Name;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string Name
    {
      get => __pbn__Name ?? "";
      set => __pbn__Name = value;
    }
    public bool ShouldSerializeName() => __pbn__Name != null;
    public void ResetName() => __pbn__Name = null;

    private uint? __pbn__Handle;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"handle", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint Handle
    {
      get => __pbn__Handle ?? default(uint);
      set => __pbn__Handle = value;
    }
    public bool ShouldSerializeHandle() => __pbn__Handle != null;
    public void ResetHandle() => __pbn__Handle = null;

    /// <summary>
    /// The userarg fields here are numbered 4 and 5, unlike 14 and 15 in Component; numbers are
    /// scoped to each message.
    /// </summary>
    private int? __pbn__Userarg1;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"userarg1", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Userarg1
    {
      get => __pbn__Userarg1 ?? default(int);
      set => __pbn__Userarg1 = value;
    }
    public bool ShouldSerializeUserarg1() => __pbn__Userarg1 != null;
    public void ResetUserarg1() => __pbn__Userarg1 = null;

    private int? __pbn__Userarg2;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"userarg2", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Userarg2
    {
      get => __pbn__Userarg2 ?? default(int);
      set => __pbn__Userarg2 = value;
    }
    public bool ShouldSerializeUserarg2() => __pbn__Userarg2 != null;
    public void ResetUserarg2() => __pbn__Userarg2 = null;

    /// <summary>
    /// Signed sfixed32 field 6; an unset value reads as 0, and the class itself does not update
    /// this number.
    /// </summary>
    private int? __pbn__Refcount;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"refcount", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Refcount
    {
      get => __pbn__Refcount ?? default(int);
      set => __pbn__Refcount = value;
    }
    public bool ShouldSerializeRefcount() => __pbn__Refcount != null;
    public void ResetRefcount() => __pbn__Refcount = null;
  }

  /// <summary>
  /// Three signed timer fields, numbered 1 to 3, each written as four-byte sfixed32 only when
  /// assigned.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class ProtocolParameters : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// An unset value reads as 0; ShouldSerializeKeepaliveTimer distinguishes that from an explicit
    /// 0, which is still sent.
    /// </summary>
    private int? __pbn__KeepaliveTimer;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"keepalive_timer", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int KeepaliveTimer
    {
      get => __pbn__KeepaliveTimer ?? default(int);
      set => __pbn__KeepaliveTimer = value;
    }
    public bool ShouldSerializeKeepaliveTimer() => __pbn__KeepaliveTimer != null;
    public void ResetKeepaliveTimer() => __pbn__KeepaliveTimer = null;

    private int? __pbn__GroupTimer;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"group_timer", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int GroupTimer
    {
      get => __pbn__GroupTimer ?? default(int);
      set => __pbn__GroupTimer = value;
    }
    public bool ShouldSerializeGroupTimer() => __pbn__GroupTimer != null;
    public void ResetGroupTimer() => __pbn__GroupTimer = null;

    private int? __pbn__RcompTimer;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"rcomp_timer", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int RcompTimer
    {
      get => __pbn__RcompTimer ?? default(int);
      set => __pbn__RcompTimer = value;
    }
    public bool ShouldSerializeRcompTimer() => __pbn__RcompTimer != null;
    public void ResetRcompTimer() => __pbn__RcompTimer = null;
  }

  /// <summary>
  /// A flat message of a name, handle and ownership fields, ending with a single 64-bit value; each
  /// field follows the nullable-backing pattern.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class Vtable : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    private string __pbn__Name;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string Name
    {
      get => __pbn__Name ?? "";
      set => __pbn__Name = value;
    }
    public bool ShouldSerializeName() => __pbn__Name != null;
    public void ResetName() => __pbn__Name = null;

    private uint? __pbn__Handle;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"handle", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint Handle
    {
      get => __pbn__Handle ?? default(uint);
      set => __pbn__Handle = value;
    }
    public bool ShouldSerializeHandle() => __pbn__Handle != null;
    public void ResetHandle() => __pbn__Handle = null;

    /// <summary>
    /// Signed sfixed32 field 3, so negative values stay four bytes; an unset value reads as 0.
    /// </summary>
    private int? __pbn__OwnerId;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"owner_id", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int OwnerId
    {
      get => __pbn__OwnerId ?? default(int);
      set => __pbn__OwnerId = value;
    }
    public bool ShouldSerializeOwnerId() => __pbn__OwnerId != null;
    public void ResetOwnerId() => __pbn__OwnerId = null;

    /// <summary>
    /// Numbered 5, after OwnerId's 3; the number is what the peer matches, not the position in the
    /// class.
    /// </summary>
    private uint? __pbn__Context;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"context", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint Context
    {
      get => __pbn__Context ?? default(uint);
      set => __pbn__Context = value;
    }
    public bool ShouldSerializeContext() => __pbn__Context != null;
    public void ResetContext() => __pbn__Context = null;

    private int? __pbn__Refcount;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"refcount", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Refcount
    {
      get => __pbn__Refcount ?? default(int);
      set => __pbn__Refcount = value;
    }
    public bool ShouldSerializeRefcount() => __pbn__Refcount != null;
    public void ResetRefcount() => __pbn__Refcount = null;

    /// <summary>
    /// Signed sfixed32 like Refcount above; an unset value reads as 0.
    /// </summary>
    private int? __pbn__Version;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"version", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public int Version
    {
      get => __pbn__Version ?? default(int);
      set => __pbn__Version = value;
    }
    public bool ShouldSerializeVersion() => __pbn__Version != null;
    public void ResetVersion() => __pbn__Version = null;

    /// <summary>
    /// The only 64-bit field in these classes: a ulong with FixedSize is fixed64, always eight
    /// bytes, so 1 is written as 01 followed by seven zero bytes.
    /// </summary>
    private ulong? __pbn__vtable;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"vtable", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public ulong vtable
    {
      get => __pbn__vtable ?? default(ulong);
      set => __pbn__vtable = value;
    }
    /// <summary>
    /// protobuf-net matches this by the exact property name, lowercase vtable included, so the
    /// property and this method have to be renamed together.
    /// </summary>
    public bool ShouldSerializevtable() => __pbn__vtable != null;
    public void Resetvtable() => __pbn__vtable = null;
  }
}
