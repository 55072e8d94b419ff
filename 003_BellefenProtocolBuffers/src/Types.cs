/*
 * Defines protobuf-net message classes (Pin, Signal, Param, Function, Thread) that map protobuf
 * fields onto C# properties by tag number. Each optional scalar is stored in a nullable or
 * reference backing field, where null means "not present on the wire". The public getter turns
 * null into a default value. protobuf-net calls the matching ShouldSerializeX method to decide
 * whether to write the field, and ResetX puts it back to "not present". Every class keeps the
 * fields it does not recognise in an extension store so they survive a read-then-write round trip.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bellefen.ProtocolBuffers
{
    #region Messages

    /// <summary>
    /// Message whose tags 1–13 are all declared; the values of several types (Halbit, Halfloat,
    /// Hals32, Halu32) sit side by side as separate optional fields, and nothing here ties which
    /// one is filled to the value of Type.
    /// </summary>
    [ProtoContract()]
    public class Pin : IExtensible
    {
      /// <summary>
      /// Null here is the only record that the field was absent; the public property cannot express
      /// absence, because its getter substitutes the default.
      /// </summary>
      private Bellefen.ProtocolBuffers.ValueType? __pbn__Type;
      [ProtoMember(1, IsRequired = false, Name=@"type", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue(Bellefen.ProtocolBuffers.ValueType.HalBit)]
      public Bellefen.ProtocolBuffers.ValueType Type
      {
        // When the field is absent, reading gives HalBit, the same value as an explicit HalBit, so
        // use ShouldSerializeType to tell the two apart.
        get { return __pbn__Type ?? Bellefen.ProtocolBuffers.ValueType.HalBit; }
        set { __pbn__Type = value; }
      }
      /// <summary>
      /// protobuf-net finds this method by the ShouldSerialize plus property name convention.
      /// Because it tests the backing field and not the value, an explicit assignment of HalBit is
      /// still written even though it equals the declared default.
      /// </summary>
      public bool ShouldSerializeType() => __pbn__Type != null;
      /// <summary>
      /// After this call the next serialization omits tag 1, and the getter falls back to HalBit
      /// again.
      /// </summary>
      public void ResetType() => __pbn__Type = null;
    
      private string __pbn__Name;
      [ProtoMember(2, IsRequired = false, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue("")]
      public string Name
      {
        // Assigning null through the setter has the same effect as ResetName: the getter returns
        // "" and the field is not written.
        get { return __pbn__Name ?? ""; }
        set { __pbn__Name = value; }
      }
      public bool ShouldSerializeName() => __pbn__Name != null;
      public void ResetName() => __pbn__Name = null;
    
      private uint? __pbn__Handle;
      /// <summary>
      /// FixedSize makes this a fixed32 field, so it always takes 4 bytes after the tag; for
      /// example a handle of 5 takes 4 bytes here against 1 byte as a varint, while values of 2^28
      /// or more are cheaper this way than the 5-byte varint.
      /// </summary>
      [ProtoMember(3, IsRequired = false, Name=@"handle", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Handle
      {
        // An absent handle reads as 0, indistinguishable from an explicit 0 unless
        // ShouldSerializeHandle is checked.
        get { return __pbn__Handle ?? default(uint); }
        set { __pbn__Handle = value; }
      }
      public bool ShouldSerializeHandle() => __pbn__Handle != null;
      public void ResetHandle() => __pbn__Handle = null;
    
      private Bellefen.ProtocolBuffers.HalPinDirection? __pbn__Dir;
      [ProtoMember(4, IsRequired = false, Name=@"dir", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue(Bellefen.ProtocolBuffers.HalPinDirection.HalIn)]
      public Bellefen.ProtocolBuffers.HalPinDirection Dir
      {
        // An absent direction reads as HalIn, which the DefaultValue attribute above also
        // declares.
        get { return __pbn__Dir ?? Bellefen.ProtocolBuffers.HalPinDirection.HalIn; }
        set { __pbn__Dir = value; }
      }
      public bool ShouldSerializeDir() => __pbn__Dir != null;
      public void ResetDir() => __pbn__Dir = null;
    
      private bool? __pbn__Halbit;
      /// <summary>
      /// A bool is written as a varint of 0 or 1, so a present field costs 2 bytes, tag included.
      /// </summary>
      [ProtoMember(5, IsRequired = false, Name=@"halbit", DataFormat = ProtoBuf.DataFormat.Default)]
      public bool Halbit
      {
        get { return __pbn__Halbit ?? default(bool); }
        set { __pbn__Halbit = value; }
      }
      public bool ShouldSerializeHalbit() => __pbn__Halbit != null;
      public void ResetHalbit() => __pbn__Halbit = null;
    
      private double? __pbn__Halfloat;
      /// <summary>
      /// A double always uses the 64-bit wire type, so a present value costs 8 bytes plus the tag,
      /// whatever its magnitude.
      /// </summary>
      [ProtoMember(6, IsRequired = false, Name=@"halfloat", DataFormat = ProtoBuf.DataFormat.Default)]
      public double Halfloat
      {
        get { return __pbn__Halfloat ?? default(double); }
        set { __pbn__Halfloat = value; }
      }
      public bool ShouldSerializeHalfloat() => __pbn__Halfloat != null;
      public void ResetHalfloat() => __pbn__Halfloat = null;
    
      private int? __pbn__Hals32;
      /// <summary>
      /// FixedSize on a signed int gives sfixed32; a value of -1 then takes 4 bytes instead of the
      /// 10 bytes a plain int32 varint needs for any negative number.
      /// </summary>
      [ProtoMember(7, IsRequired = false, Name=@"hals32", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public int Hals32
      {
        get { return __pbn__Hals32 ?? default(int); }
        set { __pbn__Hals32 = value; }
      }
      public bool ShouldSerializeHals32() => __pbn__Hals32 != null;
      public void ResetHals32() => __pbn__Hals32 = null;
    
      private uint? __pbn__Halu32;
      [ProtoMember(8, IsRequired = false, Name=@"halu32", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Halu32
      {
        get { return __pbn__Halu32 ?? default(uint); }
        set { __pbn__Halu32 = value; }
      }
      public bool ShouldSerializeHalu32() => __pbn__Halu32 != null;
      public void ResetHalu32() => __pbn__Halu32 = null;
    
      private int? __pbn__Owner;
      /// <summary>
      /// Signed and fixed-width like Hals32, so negative values cost no more than positive ones.
      /// </summary>
      [ProtoMember(9, IsRequired = false, Name=@"owner", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public int Owner
      {
        get { return __pbn__Owner ?? default(int); }
        set { __pbn__Owner = value; }
      }
      public bool ShouldSerializeOwner() => __pbn__Owner != null;
      public void ResetOwner() => __pbn__Owner = null;
    
      private bool? __pbn__Linked;
      /// <summary>
      /// Same presence rules as Halbit: false and absent both read as false, and only
      /// ShouldSerializeLinked tells them apart.
      /// </summary>
      [ProtoMember(10, IsRequired = false, Name=@"linked", DataFormat = ProtoBuf.DataFormat.Default)]
      public bool Linked
      {
        get { return __pbn__Linked ?? default(bool); }
        set { __pbn__Linked = value; }
      }
      public bool ShouldSerializeLinked() => __pbn__Linked != null;
      public void ResetLinked() => __pbn__Linked = null;
    
      private string __pbn__Oldname;
      /// <summary>
      /// Tag 11 here is a string, while in Param tag 11 is the direction enum. Tags are scoped to
      /// each message, so the two layouts are not interchangeable.
      /// </summary>
      [ProtoMember(11, IsRequired = false, Name=@"oldname", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue("")]
      public string Oldname
      {
        get { return __pbn__Oldname ?? ""; }
        set { __pbn__Oldname = value; }
      }
      public bool ShouldSerializeOldname() => __pbn__Oldname != null;
      public void ResetOldname() => __pbn__Oldname = null;
    
      /// <summary>
      /// Default for an absent value is 0.0; the getter never yields NaN from absence.
      /// </summary>
      private double? __pbn__Epsilon;
      [ProtoMember(12, IsRequired = false, Name=@"epsilon", DataFormat = ProtoBuf.DataFormat.Default)]
      public double Epsilon
      {
        get { return __pbn__Epsilon ?? default(double); }
        set { __pbn__Epsilon = value; }
      }
      public bool ShouldSerializeEpsilon() => __pbn__Epsilon != null;
      public void ResetEpsilon() => __pbn__Epsilon = null;
    
      private uint? __pbn__Flags;
      /// <summary>
      /// Written as fixed32; no bit assignments for this word are defined in this file.
      /// </summary>
      [ProtoMember(13, IsRequired = false, Name=@"flags", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Flags
      {
        get { return __pbn__Flags ?? default(uint); }
        set { __pbn__Flags = value; }
      }
      public bool ShouldSerializeFlags() => __pbn__Flags != null;
      public void ResetFlags() => __pbn__Flags = null;
    
      /// <summary>
      /// Lazily created store for fields read from the wire whose tag none of the properties above
      /// declares; protobuf-net writes them back out on serialization, so unknown data passes
      /// through untouched.
      /// </summary>
      private ProtoBuf.IExtension __pbn__extensionData;
      /// <summary>
      /// Explicit interface implementation, so it is reachable only through an IExtensible
      /// reference. With createIfMissing false it returns the current store, which is null until
      /// unknown data has been read or a store was requested.
      /// </summary>
      IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        => ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }
    
    /// <summary>
    /// Tags 1–3 and 5–8 line up with Pin, but tag 4 is not declared, so a tag-4 field in incoming
    /// data lands in the extension store rather than in any property. Tags 9–13 carry different
    /// types than in Pin: for example, tag 9 is a string here and a fixed32 integer in Pin.
    /// </summary>
    [ProtoContract()]
    public class Signal : IExtensible
    {
      private Bellefen.ProtocolBuffers.ValueType? __pbn__Type;
      [ProtoMember(1, IsRequired = false, Name=@"type", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue(Bellefen.ProtocolBuffers.ValueType.HalBit)]
      public Bellefen.ProtocolBuffers.ValueType Type
      {
        // As in Pin, absence reads as HalBit.
        get { return __pbn__Type ?? Bellefen.ProtocolBuffers.ValueType.HalBit; }
        set { __pbn__Type = value; }
      }
      public bool ShouldSerializeType() => __pbn__Type != null;
      public void ResetType() => __pbn__Type = null;
    
      private string __pbn__Name;
      [ProtoMember(2, IsRequired = false, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue("")]
      public string Name
      {
        get { return __pbn__Name ?? ""; }
        set { __pbn__Name = value; }
      }
      public bool ShouldSerializeName() => __pbn__Name != null;
      public void ResetName() => __pbn__Name = null;
    
      private uint? __pbn__Handle;
      [ProtoMember(3, IsRequired = false, Name=@"handle", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Handle
      {
        get { return __pbn__Handle ?? default(uint); }
        set { __pbn__Handle = value; }
      }
      public bool ShouldSerializeHandle() => __pbn__Handle != null;
      public void ResetHandle() => __pbn__Handle = null;
    
      private bool? __pbn__Halbit;
      /// <summary>
      /// Value tags 5 through 8 keep the same numbers and encodings as in Pin and Param.
      /// </summary>
      [ProtoMember(5, IsRequired = false, Name=@"halbit", DataFormat = ProtoBuf.DataFormat.Default)]
      public bool Halbit
      {
        get { return __pbn__Halbit ?? default(bool); }
        set { __pbn__Halbit = value; }
      }
      public bool ShouldSerializeHalbit() => __pbn__Halbit != null;
      public void ResetHalbit() => __pbn__Halbit = null;
    
      private double? __pbn__Halfloat;
      [ProtoMember(6, IsRequired = false, Name=@"halfloat", DataFormat = ProtoBuf.DataFormat.Default)]
      public double Halfloat
      {
        get { return __pbn__Halfloat ?? default(double); }
        set { __pbn__Halfloat = value; }
      }
      public bool ShouldSerializeHalfloat() => __pbn__Halfloat != null;
      public void ResetHalfloat() => __pbn__Halfloat = null;
    
      private int? __pbn__Hals32;
      [ProtoMember(7, IsRequired = false, Name=@"hals32", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public int Hals32
      {
        get { return __pbn__Hals32 ?? default(int); }
        set { __pbn__Hals32 = value; }
      }
      public bool ShouldSerializeHals32() => __pbn__Hals32 != null;
      public void ResetHals32() => __pbn__Hals32 = null;
    
      private uint? __pbn__Halu32;
      [ProtoMember(8, IsRequired = false, Name=@"halu32", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Halu32
      {
        get { return __pbn__Halu32 ?? default(uint); }
        set { __pbn__Halu32 = value; }
      }
      public bool ShouldSerializeHalu32() => __pbn__Halu32 != null;
      public void ResetHalu32() => __pbn__Halu32 = null;
    
      private string __pbn__Strval;
      /// <summary>
      /// Empty string when absent; set null or call ResetStrval to stop it being written.
      /// </summary>
      [ProtoMember(9, IsRequired = false, Name=@"strval", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue("")]
      public string Strval
      {
        get { return __pbn__Strval ?? ""; }
        set { __pbn__Strval = value; }
      }
      public bool ShouldSerializeStrval() => __pbn__Strval != null;
      public void ResetStrval() => __pbn__Strval = null;
    
      /// <summary>
      /// A byte array is already nullable, so there is no separate wrapper, and unlike the string
      /// properties the getter does not coalesce.
      /// </summary>
      private byte[] __pbn__Blob;
      [ProtoMember(10, IsRequired = false, Name=@"blob", DataFormat = ProtoBuf.DataFormat.Default)]
      public byte[] Blob
      {
        // Returns null when the field was absent, so callers must check for null before using the
        // array.
        get { return __pbn__Blob; }
        set { __pbn__Blob = value; }
      }
      /// <summary>
      /// A non-null empty array counts as present and is written as a length-delimited field of
      /// length 0 (2 bytes with its tag), which differs from leaving it null.
      /// </summary>
      public bool ShouldSerializeBlob() => __pbn__Blob != null;
      public void ResetBlob() => __pbn__Blob = null;
    
      private uint? __pbn__Readers;
      /// <summary>
      /// Readers, Writers and Bidirs are fixed32 counters with tags 11 to 13; absent reads as 0.
      /// </summary>
      [ProtoMember(11, IsRequired = false, Name=@"readers", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Readers
      {
        get { return __pbn__Readers ?? default(uint); }
        set { __pbn__Readers = value; }
      }
      public bool ShouldSerializeReaders() => __pbn__Readers != null;
      public void ResetReaders() => __pbn__Readers = null;
    
      private uint? __pbn__Writers;
      [ProtoMember(12, IsRequired = false, Name=@"writers", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Writers
      {
        get { return __pbn__Writers ?? default(uint); }
        set { __pbn__Writers = value; }
      }
      public bool ShouldSerializeWriters() => __pbn__Writers != null;
      public void ResetWriters() => __pbn__Writers = null;
    
      private uint? __pbn__Bidirs;
      [ProtoMember(13, IsRequired = false, Name=@"bidirs", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Bidirs
      {
        get { return __pbn__Bidirs ?? default(uint); }
        set { __pbn__Bidirs = value; }
      }
      public bool ShouldSerializeBidirs() => __pbn__Bidirs != null;
      public void ResetBidirs() => __pbn__Bidirs = null;
    
      private ProtoBuf.IExtension __pbn__extensionData;
      IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        => ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }
    
    /// <summary>
    /// Shares tags 1–3 and 5–10 with Signal, including Strval and Blob, and likewise leaves tag 4
    /// undeclared. Its direction moves to tag 11, and tags 12 to 15 add the old name, owner and two
    /// timing values.
    /// </summary>
    [ProtoContract()]
    public class Param : IExtensible
    {
      private Bellefen.ProtocolBuffers.ValueType? __pbn__Type;
      [ProtoMember(1, IsRequired = false, Name=@"type", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue(Bellefen.ProtocolBuffers.ValueType.HalBit)]
      public Bellefen.ProtocolBuffers.ValueType Type
      {
        get { return __pbn__Type ?? Bellefen.ProtocolBuffers.ValueType.HalBit; }
        set { __pbn__Type = value; }
      }
      public bool ShouldSerializeType() => __pbn__Type != null;
      public void ResetType() => __pbn__Type = null;
    
      private string __pbn__Name;
      [ProtoMember(2, IsRequired = false, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue("")]
      public string Name
      {
        get { return __pbn__Name ?? ""; }
        set { __pbn__Name = value; }
      }
      public bool ShouldSerializeName() => __pbn__Name != null;
      public void ResetName() => __pbn__Name = null;
    
      private uint? __pbn__Handle;
      [ProtoMember(3, IsRequired = false, Name=@"handle", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Handle
      {
        get { return __pbn__Handle ?? default(uint); }
        set { __pbn__Handle = value; }
      }
      public bool ShouldSerializeHandle() => __pbn__Handle != null;
      public void ResetHandle() => __pbn__Handle = null;
    
      private bool? __pbn__Halbit;
      [ProtoMember(5, IsRequired = false, Name=@"halbit", DataFormat = ProtoBuf.DataFormat.Default)]
      public bool Halbit
      {
        get { return __pbn__Halbit ?? default(bool); }
        set { __pbn__Halbit = value; }
      }
      public bool ShouldSerializeHalbit() => __pbn__Halbit != null;
      public void ResetHalbit() => __pbn__Halbit = null;
    
      private double? __pbn__Halfloat;
      [ProtoMember(6, IsRequired = false, Name=@"halfloat", DataFormat = ProtoBuf.DataFormat.Default)]
      public double Halfloat
      {
        get { return __pbn__Halfloat ?? default(double); }
        set { __pbn__Halfloat = value; }
      }
      public bool ShouldSerializeHalfloat() => __pbn__Halfloat != null;
      public void ResetHalfloat() => __pbn__Halfloat = null;
    
      private int? __pbn__Hals32;
      [ProtoMember(7, IsRequired = false, Name=@"hals32", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public int Hals32
      {
        get { return __pbn__Hals32 ?? default(int); }
        set { __pbn__Hals32 = value; }
      }
      public bool ShouldSerializeHals32() => __pbn__Hals32 != null;
      public void ResetHals32() => __pbn__Hals32 = null;
    
      private uint? __pbn__Halu32;
      [ProtoMember(8, IsRequired = false, Name=@"halu32", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Halu32
      {
        get { return __pbn__Halu32 ?? default(uint); }
        set { __pbn__Halu32 = value; }
      }
      public bool ShouldSerializeHalu32() => __pbn__Halu32 != null;
      public void ResetHalu32() => __pbn__Halu32 = null;
    
      private string __pbn__Strval;
      [ProtoMember(9, IsRequired = false, Name=@"strval", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue("")]
      public string Strval
      {
        get { return __pbn__Strval ?? ""; }
        set { __pbn__Strval = value; }
      }
      public bool ShouldSerializeStrval() => __pbn__Strval != null;
      public void ResetStrval() => __pbn__Strval = null;
    
      private byte[] __pbn__Blob;
      /// <summary>
      /// Same presence rules as Signal.Blob: the getter can return null, and an empty array is
      /// still written.
      /// </summary>
      [ProtoMember(10, IsRequired = false, Name=@"blob", DataFormat = ProtoBuf.DataFormat.Default)]
      public byte[] Blob
      {
        get { return __pbn__Blob; }
        set { __pbn__Blob = value; }
      }
      public bool ShouldSerializeBlob() => __pbn__Blob != null;
      public void ResetBlob() => __pbn__Blob = null;
    
      private Bellefen.ProtocolBuffers.HalParamDirection? __pbn__Dir;
      /// <summary>
      /// Tag 11 uses the HalParamDirection enum, not HalPinDirection as in Pin, and is written as a
      /// varint of the enum's numeric value.
      /// </summary>
      [ProtoMember(11, IsRequired = false, Name=@"dir", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue(Bellefen.ProtocolBuffers.HalParamDirection.HalRo)]
      public Bellefen.ProtocolBuffers.HalParamDirection Dir
      {
        // An absent direction reads as HalRo.
        get { return __pbn__Dir ?? Bellefen.ProtocolBuffers.HalParamDirection.HalRo; }
        set { __pbn__Dir = value; }
      }
      public bool ShouldSerializeDir() => __pbn__Dir != null;
      public void ResetDir() => __pbn__Dir = null;
    
      private string __pbn__Oldname;
      [ProtoMember(12, IsRequired = false, Name=@"oldname", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue("")]
      public string Oldname
      {
        get { return __pbn__Oldname ?? ""; }
        set { __pbn__Oldname = value; }
      }
      public bool ShouldSerializeOldname() => __pbn__Oldname != null;
      public void ResetOldname() => __pbn__Oldname = null;
    
      private int? __pbn__Owner;
      /// <summary>
      /// Owner is tag 13 here but tag 9 in Pin; code copying between the two must map by property,
      /// not by tag.
      /// </summary>
      [ProtoMember(13, IsRequired = false, Name=@"owner", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public int Owner
      {
        get { return __pbn__Owner ?? default(int); }
        set { __pbn__Owner = value; }
      }
      public bool ShouldSerializeOwner() => __pbn__Owner != null;
      public void ResetOwner() => __pbn__Owner = null;
    
      private int? __pbn__Runtime;
      /// <summary>
      /// Signed fixed32 here, while Function.Runtime is an unsigned fixed32. Both use the same
      /// 4-byte wire type, so the same bytes read as a negative number here once the top bit is
      /// set.
      /// </summary>
      [ProtoMember(14, IsRequired = false, Name=@"runtime", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public int Runtime
      {
        get { return __pbn__Runtime ?? default(int); }
        set { __pbn__Runtime = value; }
      }
      public bool ShouldSerializeRuntime() => __pbn__Runtime != null;
      public void ResetRuntime() => __pbn__Runtime = null;
    
      private int? __pbn__Maytime;
      /// <summary>
      /// Signed fixed32 with the same encoding as Runtime; an absent value reads as 0.
      /// </summary>
      [ProtoMember(15, IsRequired = false, Name=@"maytime", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public int Maytime
      {
        get { return __pbn__Maytime ?? default(int); }
        set { __pbn__Maytime = value; }
      }
      public bool ShouldSerializeMaytime() => __pbn__Maytime != null;
      public void ResetMaytime() => __pbn__Maytime = null;
    
      private ProtoBuf.IExtension __pbn__extensionData;
      IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        => ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }
    
    /// <summary>
    /// Field numbering starts again at tag 1 for Name, and there is no value or direction field.
    /// The timing and user counters are unsigned fixed32.
    /// </summary>
    [ProtoContract()]
    public class Function : IExtensible
    {
      private string __pbn__Name;
      [ProtoMember(1, IsRequired = false, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue("")]
      public string Name
      {
        get { return __pbn__Name ?? ""; }
        set { __pbn__Name = value; }
      }
      public bool ShouldSerializeName() => __pbn__Name != null;
      public void ResetName() => __pbn__Name = null;
    
      private uint? __pbn__Handle;
      [ProtoMember(2, IsRequired = false, Name=@"handle", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Handle
      {
        get { return __pbn__Handle ?? default(uint); }
        set { __pbn__Handle = value; }
      }
      public bool ShouldSerializeHandle() => __pbn__Handle != null;
      public void ResetHandle() => __pbn__Handle = null;
    
      private uint? __pbn__OwnerId;
      /// <summary>
      /// The wire name is owner_id while the C# property is OwnerId. The name only matters for text
      /// or JSON forms; binary encoding uses tag 3.
      /// </summary>
      [ProtoMember(3, IsRequired = false, Name=@"owner_id", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint OwnerId
      {
        get { return __pbn__OwnerId ?? default(uint); }
        set { __pbn__OwnerId = value; }
      }
      public bool ShouldSerializeOwnerId() => __pbn__OwnerId != null;
      public void ResetOwnerId() => __pbn__OwnerId = null;
    
      private uint? __pbn__Users;
      /// <summary>
      /// Users is an unsigned fixed32 and reads as 0 when absent.
      /// </summary>
      [ProtoMember(4, IsRequired = false, Name=@"users", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Users
      {
        get { return __pbn__Users ?? default(uint); }
        set { __pbn__Users = value; }
      }
      public bool ShouldSerializeUsers() => __pbn__Users != null;
      public void ResetUsers() => __pbn__Users = null;
    
      private uint? __pbn__Runtime;
      /// <summary>
      /// Unsigned here, unlike Param.Runtime: a stored bit pattern with the top bit set reads as a
      /// value above 2^31 rather than as a negative number.
      /// </summary>
      [ProtoMember(5, IsRequired = false, Name=@"runtime", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Runtime
      {
        get { return __pbn__Runtime ?? default(uint); }
        set { __pbn__Runtime = value; }
      }
      public bool ShouldSerializeRuntime() => __pbn__Runtime != null;
      public void ResetRuntime() => __pbn__Runtime = null;
    
      private uint? __pbn__Maxtime;
      [ProtoMember(6, IsRequired = false, Name=@"maxtime", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Maxtime
      {
        get { return __pbn__Maxtime ?? default(uint); }
        set { __pbn__Maxtime = value; }
      }
      public bool ShouldSerializeMaxtime() => __pbn__Maxtime != null;
      public void ResetMaxtime() => __pbn__Maxtime = null;
    
      private bool? __pbn__Reentrant;
      /// <summary>
      /// Like the other bools, a present value is a single varint byte after the tag.
      /// </summary>
      [ProtoMember(7, IsRequired = false, Name=@"reentrant", DataFormat = ProtoBuf.DataFormat.Default)]
      public bool Reentrant
      {
        get { return __pbn__Reentrant ?? default(bool); }
        set { __pbn__Reentrant = value; }
      }
      public bool ShouldSerializeReentrant() => __pbn__Reentrant != null;
      public void ResetReentrant() => __pbn__Reentrant = null;
    
      private Bellefen.ProtocolBuffers.HalFunctType? __pbn__Type;
      [ProtoMember(8, IsRequired = false, Name=@"type", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue(Bellefen.ProtocolBuffers.HalFunctType.FsLegacyThreadfunc)]
      public Bellefen.ProtocolBuffers.HalFunctType Type
      {
        // When absent, the type reads as FsLegacyThreadfunc, matching the DefaultValue attribute.
        get { return __pbn__Type ?? Bellefen.ProtocolBuffers.HalFunctType.FsLegacyThreadfunc; }
        set { __pbn__Type = value; }
      }
      public bool ShouldSerializeType() => __pbn__Type != null;
      public void ResetType() => __pbn__Type = null;
    
      private bool? __pbn__MaxtimeIncreased;
      /// <summary>
      /// Wire name maxtime_increased, tag 9; false and absent both read as false.
      /// </summary>
      [ProtoMember(9, IsRequired = false, Name=@"maxtime_increased", DataFormat = ProtoBuf.DataFormat.Default)]
      public bool MaxtimeIncreased
      {
        get { return __pbn__MaxtimeIncreased ?? default(bool); }
        set { __pbn__MaxtimeIncreased = value; }
      }
      public bool ShouldSerializeMaxtimeIncreased() => __pbn__MaxtimeIncreased != null;
      public void ResetMaxtimeIncreased() => __pbn__MaxtimeIncreased = null;
    
      private ProtoBuf.IExtension __pbn__extensionData;
      IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        => ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }
    
    /// <summary>
    /// Per-thread message whose tag 8 is the only repeated field in this file. All its scalars
    /// follow the same nullable presence pattern as the other classes.
    /// </summary>
    [ProtoContract()]
    public class Thread : IExtensible
    {
    
      private string __pbn__Name;
      [ProtoMember(1, IsRequired = false, Name=@"name", DataFormat = ProtoBuf.DataFormat.Default)]
      [DefaultValue("")]
      public string Name
      {
        get { return __pbn__Name ?? ""; }
        set { __pbn__Name = value; }
      }
      public bool ShouldSerializeName() => __pbn__Name != null;
      public void ResetName() => __pbn__Name = null;
    
      private uint? __pbn__Handle;
      [ProtoMember(2, IsRequired = false, Name=@"handle", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Handle
      {
        get { return __pbn__Handle ?? default(uint); }
        set { __pbn__Handle = value; }
      }
      public bool ShouldSerializeHandle() => __pbn__Handle != null;
      public void ResetHandle() => __pbn__Handle = null;
    
      private bool? __pbn__UsesFp;
      /// <summary>
      /// Bool at tag 3; use ShouldSerializeUsesFp to see whether it was sent.
      /// </summary>
      [ProtoMember(3, IsRequired = false, Name=@"uses_fp", DataFormat = ProtoBuf.DataFormat.Default)]
      public bool UsesFp
      {
        get { return __pbn__UsesFp ?? default(bool); }
        set { __pbn__UsesFp = value; }
      }
      public bool ShouldSerializeUsesFp() => __pbn__UsesFp != null;
      public void ResetUsesFp() => __pbn__UsesFp = null;
    
      private uint? __pbn__Period;
      /// <summary>
      /// Unsigned fixed32, with 0 when absent; no unit is stated here.
      /// </summary>
      [ProtoMember(4, IsRequired = false, Name=@"period", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint Period
      {
        get { return __pbn__Period ?? default(uint); }
        set { __pbn__Period = value; }
      }
      public bool ShouldSerializePeriod() => __pbn__Period != null;
      public void ResetPeriod() => __pbn__Period = null;
    
      private int? __pbn__Priority;
      /// <summary>
      /// Signed fixed32, so a negative priority costs the same 4 bytes as a positive one.
      /// </summary>
      [ProtoMember(5, IsRequired = false, Name=@"priority", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public int Priority
      {
        get { return __pbn__Priority ?? default(int); }
        set { __pbn__Priority = value; }
      }
      public bool ShouldSerializePriority() => __pbn__Priority != null;
      public void ResetPriority() => __pbn__Priority = null;
    
      private uint? __pbn__TaskId;
      /// <summary>
      /// TaskId and CpuId are unsigned fixed32 at tags 6 and 7, and each reads as 0 when absent.
      /// </summary>
      [ProtoMember(6, IsRequired = false, Name=@"task_id", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint TaskId
      {
        get { return __pbn__TaskId ?? default(uint); }
        set { __pbn__TaskId = value; }
      }
      public bool ShouldSerializeTaskId() => __pbn__TaskId != null;
      public void ResetTaskId() => __pbn__TaskId = null;
    
      private uint? __pbn__CpuId;
      [ProtoMember(7, IsRequired = false, Name=@"cpu_id", DataFormat = ProtoBuf.DataFormat.FixedSize)]
      public uint CpuId
      {
        get { return __pbn__CpuId ?? default(uint); }
        set { __pbn__CpuId = value; }
      }
      public bool ShouldSerializeCpuId() => __pbn__CpuId != null;
      public void ResetCpuId() => __pbn__CpuId = null;
    
      /// <summary>
      /// A repeated string field: each list entry is written as its own tag-8 field in list order,
      /// and an empty list writes nothing. It has no ShouldSerialize or Reset pair, since presence
      /// is simply the list being non-empty. The property is get-only and starts as an empty list,
      /// so protobuf-net adds decoded entries to it; callers clear or change the existing list
      /// rather than replacing it.
      /// </summary>
      [ProtoMember(8, Name=@"function", DataFormat = ProtoBuf.DataFormat.Default)]
      public List<string> Functions { get; } = new List<string>();
    
      /// <summary>
      /// Same pass-through store as in the other messages; unknown tags on a thread message, such
      /// as any tag above 8, are kept here.
      /// </summary>
      private ProtoBuf.IExtension __pbn__extensionData;
      IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        => ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }
    
    #endregion
}
