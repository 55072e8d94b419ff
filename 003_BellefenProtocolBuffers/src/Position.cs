/*
 * Holds optional double coordinates for protobuf-net: each axis is a nullable backing field behind
 * a plain double property, so a missing axis reads as 0 while the serializer, through the
 * ShouldSerialize convention, writes only axes that were assigned. Reset returns an axis to
 * absent. EmcPose nests a PmCartesian for X, Y and Z and keeps the other axes itself; a null Tran
 * is left out of the output.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// Axis position; an axis not sent reads as 0 and is told apart by ShouldSerialize.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class Position : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Holds fields from the wire that no member maps to; reached only through an IExtensible
    /// reference, since the accessor is an explicit interface implementation.
    /// </summary>
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Null means never set; assigning 0.0 makes it non-null, so an explicit zero is still written.
    /// </summary>
    private double? __pbn__X;
    [global::ProtoBuf.ProtoMember(3, Name = @"x")]
    public double X
    {
      // Example: after new Position { Z = -1.5 }, X reads 0 and only field 5 (z) is serialized.
      get => __pbn__X ?? default(double);
      set => __pbn__X = value;
    }
    /// <summary>
    /// Named to the protobuf-net ShouldSerialize pattern, which the serializer calls to decide
    /// whether field 3 is emitted.
    /// </summary>
    public bool ShouldSerializeX() => __pbn__X != null;
    /// <summary>
    /// Returns the axis to unset, unlike X = 0, which keeps it present.
    /// </summary>
    public void ResetX() => __pbn__X = null;

    private double? __pbn__Y;
    [global::ProtoBuf.ProtoMember(4, Name = @"y")]
    public double Y
    {
      get => __pbn__Y ?? default(double);
      set => __pbn__Y = value;
    }
    public bool ShouldSerializeY() => __pbn__Y != null;
    public void ResetY() => __pbn__Y = null;

    private double? __pbn__Z;
    [global::ProtoBuf.ProtoMember(5, Name = @"z")]
    public double Z
    {
      get => __pbn__Z ?? default(double);
      set => __pbn__Z = value;
    }
    public bool ShouldSerializeZ() => __pbn__Z != null;
    public void ResetZ() => __pbn__Z = null;

    /// <summary>
    /// Rotary and secondary axes follow at field numbers 6 to 11, in the same nullable pattern.
    /// </summary>
    private double? __pbn__A;
    [global::ProtoBuf.ProtoMember(6, Name = @"a")]
    public double A
    {
      get => __pbn__A ?? default(double);
      set => __pbn__A = value;
    }
    public bool ShouldSerializeA() => __pbn__A != null;
    public void ResetA() => __pbn__A = null;

    private double? __pbn__B;
    [global::ProtoBuf.ProtoMember(7, Name = @"b")]
    public double B
    {
      get => __pbn__B ?? default(double);
      set => __pbn__B = value;
    }
    public bool ShouldSerializeB() => __pbn__B != null;
    public void ResetB() => __pbn__B = null;

    private double? __pbn__C;
    [global::ProtoBuf.ProtoMember(8, Name = @"c")]
    public double C
    {
      get => __pbn__C ?? default(double);
      set => __pbn__C = value;
    }
    public bool ShouldSerializeC() => __pbn__C != null;
    public void ResetC() => __pbn__C = null;

    private double? __pbn__U;
    [global::ProtoBuf.ProtoMember(9, Name = @"u")]
    public double U
    {
      get => __pbn__U ?? default(double);
      set => __pbn__U = value;
    }
    public bool ShouldSerializeU() => __pbn__U != null;
    public void ResetU() => __pbn__U = null;

    private double? __pbn__V;
    [global::ProtoBuf.ProtoMember(10, Name = @"v")]
    public double V
    {
      get => __pbn__V ?? default(double);
      set => __pbn__V = value;
    }
    public bool ShouldSerializeV() => __pbn__V != null;
    public void ResetV() => __pbn__V = null;

    private double? __pbn__W;
    [global::ProtoBuf.ProtoMember(11, Name = @"w")]
    public double W
    {
      get => __pbn__W ?? default(double);
      set => __pbn__W = value;
    }
    public bool ShouldSerializeW() => __pbn__W != null;
    public void ResetW() => __pbn__W = null;
  }

  /// <summary>
  /// Cartesian point.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class PmCartesian : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Same extension store as Position; unknown fields decoded into a point are kept here.
    /// </summary>
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Here x, y and z use field numbers 1 to 3, not the 3 to 5 of Position, so bytes of one
    /// decoded as the other put values under the wrong axes: Position's x at field 3 would land in
    /// PmCartesian's Z.
    /// </summary>
    private double? __pbn__X;
    [global::ProtoBuf.ProtoMember(1, Name = @"x")]
    public double X
    {
      get => __pbn__X ?? default(double);
      set => __pbn__X = value;
    }
    public bool ShouldSerializeX() => __pbn__X != null;
    public void ResetX() => __pbn__X = null;

    private double? __pbn__Y;
    [global::ProtoBuf.ProtoMember(2, Name = @"y")]
    public double Y
    {
      get => __pbn__Y ?? default(double);
      set => __pbn__Y = value;
    }
    public bool ShouldSerializeY() => __pbn__Y != null;
    public void ResetY() => __pbn__Y = null;

    private double? __pbn__Z;
    [global::ProtoBuf.ProtoMember(3, Name = @"z")]
    public double Z
    {
      get => __pbn__Z ?? default(double);
      set => __pbn__Z = value;
    }
    public bool ShouldSerializeZ() => __pbn__Z != null;
    public void ResetZ() => __pbn__Z = null;
  }

  /// <summary>
  /// Pose: translation plus the rotary and secondary linear axes.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcPose : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// A reference with no nullable backing field; left null, the translation is not written, and
    /// reading it gives null rather than a zero point.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, Name = @"tran")]
    public PmCartesian Tran { get; set; }

    /// <summary>
    /// Rotary axes take field numbers 2 to 4 and U, V, W take 5 to 7, the same pattern as Position
    /// with different numbers.
    /// </summary>
    private double? __pbn__A;
    [global::ProtoBuf.ProtoMember(2, Name = @"a")]
    public double A
    {
      get => __pbn__A ?? default(double);
      set => __pbn__A = value;
    }
    public bool ShouldSerializeA() => __pbn__A != null;
    public void ResetA() => __pbn__A = null;

    private double? __pbn__B;
    [global::ProtoBuf.ProtoMember(3, Name = @"b")]
    public double B
    {
      get => __pbn__B ?? default(double);
      set => __pbn__B = value;
    }
    public bool ShouldSerializeB() => __pbn__B != null;
    public void ResetB() => __pbn__B = null;

    private double? __pbn__C;
    [global::ProtoBuf.ProtoMember(4, Name = @"c")]
    public double C
    {
      get => __pbn__C ?? default(double);
      set => __pbn__C = value;
    }
    public bool ShouldSerializeC() => __pbn__C != null;
    public void ResetC() => __pbn__C = null;

    private double? __pbn__U;
    [global::ProtoBuf.ProtoMember(5, Name = @"u")]
    public double U
    {
      get => __pbn__U ?? default(double);
      set => __pbn__U = value;
    }
    public bool ShouldSerializeU() => __pbn__U != null;
    public void ResetU() => __pbn__U = null;

    private double? __pbn__V;
    [global::ProtoBuf.ProtoMember(6, Name = @"v")]
    public double V
    {
      get => __pbn__V ?? default(double);
      set => __pbn__V = value;
    }
    public bool ShouldSerializeV() => __pbn__V != null;
    public void ResetV() => __pbn__V = null;

    /// <summary>
    /// Last axis, field 7; as with the others, reading W when unset gives 0 without setting it.
    /// </summary>
    private double? __pbn__W;
    [global::ProtoBuf.ProtoMember(7, Name = @"w")]
    public double W
    {
      get => __pbn__W ?? default(double);
      set => __pbn__W = value;
    }
    public bool ShouldSerializeW() => __pbn__W != null;
    public void ResetW() => __pbn__W = null;
  }
}
