/*
 * Defines message contracts that protobuf-net maps to and from Protocol Buffers wire data. There
 * are two index/value pair messages, one holding an int and one holding a double, and a
 * configuration message with scalars, enums, strings and repeated nested messages. Each optional
 * scalar keeps a nullable backing field, so the object records whether a value was set or read
 * separately from what the getter returns. The matching ShouldSerialize method reports that
 * presence to the serializer, and the Reset method clears it. Lists are created with the object
 * and filled in place, and every class keeps unrecognized fields in an extension store reached
 * through IExtensible.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// Pairs a required int index with an optional int value; the presence rules below decide whether
  /// the value reaches the wire at all.
  /// </summary>
  [ProtoBuf.ProtoContract()]
  public class EmcStatusMCode : ProtoBuf.IExtensible
  {
    /// <summary>
    /// Holds wire fields whose tag numbers this contract does not declare; it stays null until an
    /// extension store is requested through GetExtensionObject, and only that method reads or
    /// writes it.
    /// </summary>
    private ProtoBuf.IExtension __pbn__extensionData;
    /// <summary>
    /// IsRequired makes protobuf-net write tag 1 on every serialization, so a zero index still
    /// appears on the wire, unlike the optional Value whose output depends on ShouldSerializeValue.
    /// </summary>
    [ProtoBuf.ProtoMember(1, Name = @"index", IsRequired = true)]
    public int Index { get; set; } = default(int);

    /// <summary>
    /// Null means the value is absent; the getter hides this by returning 0, so only
    /// ShouldSerializeValue can tell an unset value from an explicit 0.
    /// </summary>
    private int? __pbn__Value;
    [ProtoBuf.ProtoMember(2, Name = @"value")]
    public int Value
    {
      get { return __pbn__Value ?? default(int); }
      set { __pbn__Value = value; }
    }

    /// <summary>
    /// protobuf-net calls this by naming convention before writing tag 2. Example: a new instance
    /// writes only the index; after Value = 0 this returns true and a zero is written too; after
    /// ResetValue it is back to writing the index alone.
    /// </summary>
    public bool ShouldSerializeValue()
    {
      return __pbn__Value != null;
    }

    public void ResetValue()
    {
      __pbn__Value = null;
    }

    /// <summary>
    /// Explicit interface implementation, so this is reachable only through an IExtensible
    /// reference; passing the field by ref lets the helper create the store on demand and save it
    /// back into __pbn__extensionData.
    /// </summary>
    ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    {
      return ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }
  }

  /// <summary>
  /// Same shape and presence rules as EmcStatusMCode, but Value is a double, which protobuf encodes
  /// as a fixed eight bytes rather than a varint.
  /// </summary>
  [ProtoBuf.ProtoContract()]
  public class EmcStatusSetting : ProtoBuf.IExtensible
  {
    private ProtoBuf.IExtension __pbn__extensionData;
    /// <summary>
    /// Required like the int variant's index; because int maps to a protobuf int32 varint, a
    /// negative Index still encodes, but takes ten bytes.
    /// </summary>
    [ProtoBuf.ProtoMember(1, Name = @"index", IsRequired = true)]
    public int Index { get; set; } = default(int);

    /// <summary>
    /// Null marks Value as absent; an unset value reads as 0.0, and only ShouldSerializeValue
    /// distinguishes that from an explicit 0.0.
    /// </summary>
    private double? __pbn__Value;
    [ProtoBuf.ProtoMember(2, Name = @"value")]
    public double Value
    {
      get { return __pbn__Value ?? default(double); }
      set { __pbn__Value = value; }
    }

    public bool ShouldSerializeValue()
    {
      return __pbn__Value != null;
    }

    /// <summary>
    /// Clearing the backing field makes the next serialization omit tag 2 while leaving Index
    /// untouched.
    /// </summary>
    public void ResetValue()
    {
      __pbn__Value = null;
    }

    ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    {
      return ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }
  }

  /// <summary>
  /// Configuration message in which nearly every scalar follows the nullable-field pattern, so a
  /// message carrying only a few tags leaves the rest unset and their getters return the defaults
  /// written in each getter.
  /// </summary>
  [ProtoBuf.ProtoContract()]
  public class EmcStatusConfig : ProtoBuf.IExtensible
  {
    private ProtoBuf.IExtension __pbn__extensionData;
    /// <summary>
    /// The serializer matches fields by tag number, not declaration order, so tags here appear out
    /// of sequence (4 and 38 are declared before 3) without changing the encoding.
    /// </summary>
    private double? __pbn__DefaultAcceleration;
    [ProtoBuf.ProtoMember(1, Name = @"default_acceleration")]
    public double DefaultAcceleration
    {
      get { return __pbn__DefaultAcceleration ?? default(double); }
      set { __pbn__DefaultAcceleration = value; }
    }

    public bool ShouldSerializeDefaultAcceleration()
    {
      return __pbn__DefaultAcceleration != null;
    }

    public void ResetDefaultAcceleration()
    {
      __pbn__DefaultAcceleration = null;
    }

    /// <summary>
    /// Repeated field: the list is created with the object and has no setter, so deserialization
    /// appends decoded entries to it. An empty list writes nothing for tag 4, and nothing shown
    /// keeps the separate Axes count in step with Axis.Count.
    /// </summary>
    [ProtoBuf.ProtoMember(4, Name = @"axis")]
    public System.Collections.Generic.List<EmcStatusConfigAxis> Axis { get; } = new System.Collections.Generic.List<EmcStatusConfigAxis>();

    /// <summary>
    /// The property name is plural while the wire name stays user_command; only the tag number 38
    /// matters in the binary encoding.
    /// </summary>
    [ProtoBuf.ProtoMember(38, Name = @"user_command")]
    public System.Collections.Generic.List<EmcStatusUserCommand> UserCommands { get; } = new System.Collections.Generic.List<EmcStatusUserCommand>();

    /// <summary>
    /// Unset reads as 0, the same as a received zero; use ShouldSerializeAxes to tell them apart.
    /// </summary>
    private int? __pbn__Axes;
    [ProtoBuf.ProtoMember(3, Name = @"axes")]
    public int Axes
    {
      get { return __pbn__Axes ?? default(int); }
      set { __pbn__Axes = value; }
    }

    public bool ShouldSerializeAxes()
    {
      return __pbn__Axes != null;
    }

    public void ResetAxes()
    {
      __pbn__Axes = null;
    }

    private int? __pbn__AxisMask;
    [ProtoBuf.ProtoMember(5, Name = @"axis_mask")]
    public int AxisMask
    {
      get { return __pbn__AxisMask ?? default(int); }
      set { __pbn__AxisMask = value; }
    }

    public bool ShouldSerializeAxisMask()
    {
      return __pbn__AxisMask != null;
    }

    public void ResetAxisMask()
    {
      __pbn__AxisMask = null;
    }

    private double? __pbn__CycleTime;
    [ProtoBuf.ProtoMember(6, Name = @"cycle_time")]
    public double CycleTime
    {
      get { return __pbn__CycleTime ?? default(double); }
      set { __pbn__CycleTime = value; }
    }

    public bool ShouldSerializeCycleTime()
    {
      return __pbn__CycleTime != null;
    }

    public void ResetCycleTime()
    {
      __pbn__CycleTime = null;
    }

    private int? __pbn__Debug;
    [ProtoBuf.ProtoMember(7, Name = @"debug")]
    public int Debug
    {
      get { return __pbn__Debug ?? default(int); }
      set { __pbn__Debug = value; }
    }

    public bool ShouldSerializeDebug()
    {
      return __pbn__Debug != null;
    }

    public void ResetDebug()
    {
      __pbn__Debug = null;
    }

    /// <summary>
    /// When tag 8 is absent the getter falls back to KinematicsIdentity rather than a bare zero,
    /// and the DefaultValue attribute names the same member, so the declared default and the getter
    /// agree.
    /// </summary>
    private EmcKinematicsType? __pbn__KinematicsType;
    [global::System.ComponentModel.DefaultValue(EmcKinematicsType.KinematicsIdentity)]
    [ProtoBuf.ProtoMember(8, Name = @"kinematics_type")]
    public EmcKinematicsType KinematicsType
    {
      get { return __pbn__KinematicsType ?? EmcKinematicsType.KinematicsIdentity; }
      set { __pbn__KinematicsType = value; }
    }

    /// <summary>
    /// Presence, not value, decides output: assigning KinematicsIdentity explicitly still makes
    /// this return true and writes tag 8.
    /// </summary>
    public bool ShouldSerializeKinematicsType()
    {
      return __pbn__KinematicsType != null;
    }

    public void ResetKinematicsType()
    {
      __pbn__KinematicsType = null;
    }

    private double? __pbn__MaxAcceleration;
    [ProtoBuf.ProtoMember(10, Name = @"max_acceleration")]
    public double MaxAcceleration
    {
      get { return __pbn__MaxAcceleration ?? default(double); }
      set { __pbn__MaxAcceleration = value; }
    }

    public bool ShouldSerializeMaxAcceleration()
    {
      return __pbn__MaxAcceleration != null;
    }

    public void ResetMaxAcceleration()
    {
      __pbn__MaxAcceleration = null;
    }

    private double? __pbn__MaxVelocity;
    [ProtoBuf.ProtoMember(11, Name = @"max_velocity")]
    public double MaxVelocity
    {
      get { return __pbn__MaxVelocity ?? default(double); }
      set { __pbn__MaxVelocity = value; }
    }

    public bool ShouldSerializeMaxVelocity()
    {
      return __pbn__MaxVelocity != null;
    }

    public void ResetMaxVelocity()
    {
      __pbn__MaxVelocity = null;
    }

    /// <summary>
    /// Reads as LinearUnitsInch when tag 12 was never received or was reset; changing that default
    /// means changing both the attribute and the getter.
    /// </summary>
    private EmcLinearUnitsType? __pbn__LinearUnits;
    [global::System.ComponentModel.DefaultValue(EmcLinearUnitsType.LinearUnitsInch)]
    [ProtoBuf.ProtoMember(12, Name = @"linear_units")]
    public EmcLinearUnitsType LinearUnits
    {
      get { return __pbn__LinearUnits ?? EmcLinearUnitsType.LinearUnitsInch; }
      set { __pbn__LinearUnits = value; }
    }

    public bool ShouldSerializeLinearUnits()
    {
      return __pbn__LinearUnits != null;
    }

    public void ResetLinearUnits()
    {
      __pbn__LinearUnits = null;
    }

    private double? __pbn__DefaultVelocity;
    [ProtoBuf.ProtoMember(13, Name = @"default_velocity")]
    public double DefaultVelocity
    {
      get { return __pbn__DefaultVelocity ?? default(double); }
      set { __pbn__DefaultVelocity = value; }
    }

    public bool ShouldSerializeDefaultVelocity()
    {
      return __pbn__DefaultVelocity != null;
    }

    public void ResetDefaultVelocity()
    {
      __pbn__DefaultVelocity = null;
    }

    /// <summary>
    /// Another get-only repeated field; entries are removed with the list's own methods, since the
    /// property cannot be replaced.
    /// </summary>
    [ProtoBuf.ProtoMember(14, Name = @"program_extension")]
    public System.Collections.Generic.List<EmcProgramExtension> ProgramExtensions { get; } = new System.Collections.Generic.List<EmcProgramExtension>();

    /// <summary>
    /// Unset reads as EmcConfigRelativeOffset, the member named in both the attribute and the
    /// getter fallback.
    /// </summary>
    private EmcPositionOffsetType? __pbn__PositionOffset;
    [global::System.ComponentModel.DefaultValue(EmcPositionOffsetType.EmcConfigRelativeOffset)]
    [ProtoBuf.ProtoMember(15, Name = @"position_offset")]
    public EmcPositionOffsetType PositionOffset
    {
      get { return __pbn__PositionOffset ?? EmcPositionOffsetType.EmcConfigRelativeOffset; }
      set { __pbn__PositionOffset = value; }
    }

    public bool ShouldSerializePositionOffset()
    {
      return __pbn__PositionOffset != null;
    }

    public void ResetPositionOffset()
    {
      __pbn__PositionOffset = null;
    }

    /// <summary>
    /// Unset reads as EmcConfigActualFeedback; as with the other enums, an explicit assignment of
    /// that member is still serialized.
    /// </summary>
    private EmcPositionFeedbackType? __pbn__PositionFeedback;
    [global::System.ComponentModel.DefaultValue(EmcPositionFeedbackType.EmcConfigActualFeedback)]
    [ProtoBuf.ProtoMember(16, Name = @"position_feedback")]
    public EmcPositionFeedbackType PositionFeedback
    {
      get { return __pbn__PositionFeedback ?? EmcPositionFeedbackType.EmcConfigActualFeedback; }
      set { __pbn__PositionFeedback = value; }
    }

    public bool ShouldSerializePositionFeedback()
    {
      return __pbn__PositionFeedback != null;
    }

    public void ResetPositionFeedback()
    {
      __pbn__PositionFeedback = null;
    }

    /// <summary>
    /// Nothing here ties MinFeedOverride to MaxFeedOverride; each is stored and sent independently,
    /// and an unset one reads as 0.0.
    /// </summary>
    private double? __pbn__MaxFeedOverride;
    [ProtoBuf.ProtoMember(17, Name = @"max_feed_override")]
    public double MaxFeedOverride
    {
      get { return __pbn__MaxFeedOverride ?? default(double); }
      set { __pbn__MaxFeedOverride = value; }
    }

    public bool ShouldSerializeMaxFeedOverride()
    {
      return __pbn__MaxFeedOverride != null;
    }

    public void ResetMaxFeedOverride()
    {
      __pbn__MaxFeedOverride = null;
    }

    private double? __pbn__MinFeedOverride;
    [ProtoBuf.ProtoMember(18, Name = @"min_feed_override")]
    public double MinFeedOverride
    {
      get { return __pbn__MinFeedOverride ?? default(double); }
      set { __pbn__MinFeedOverride = value; }
    }

    public bool ShouldSerializeMinFeedOverride()
    {
      return __pbn__MinFeedOverride != null;
    }

    public void ResetMinFeedOverride()
    {
      __pbn__MinFeedOverride = null;
    }

    /// <summary>
    /// The spindle override bounds follow the same independent, presence-tracked pattern as the
    /// feed override pair.
    /// </summary>
    private double? __pbn__MaxSpindleOverride;
    [ProtoBuf.ProtoMember(19, Name = @"max_spindle_override")]
    public double MaxSpindleOverride
    {
      get { return __pbn__MaxSpindleOverride ?? default(double); }
      set { __pbn__MaxSpindleOverride = value; }
    }

    public bool ShouldSerializeMaxSpindleOverride()
    {
      return __pbn__MaxSpindleOverride != null;
    }

    public void ResetMaxSpindleOverride()
    {
      __pbn__MaxSpindleOverride = null;
    }

    private double? __pbn__MinSpindleOverride;
    [ProtoBuf.ProtoMember(20, Name = @"min_spindle_override")]
    public double MinSpindleOverride
    {
      get { return __pbn__MinSpindleOverride ?? default(double); }
      set { __pbn__MinSpindleOverride = value; }
    }

    public bool ShouldSerializeMinSpindleOverride()
    {
      return __pbn__MinSpindleOverride != null;
    }

    public void ResetMinSpindleOverride()
    {
      __pbn__MinSpindleOverride = null;
    }

    private double? __pbn__DefaultSpindleSpeed;
    [ProtoBuf.ProtoMember(21, Name = @"default_spindle_speed")]
    public double DefaultSpindleSpeed
    {
      get { return __pbn__DefaultSpindleSpeed ?? default(double); }
      set { __pbn__DefaultSpindleSpeed = value; }
    }

    public bool ShouldSerializeDefaultSpindleSpeed()
    {
      return __pbn__DefaultSpindleSpeed != null;
    }

    public void ResetDefaultSpindleSpeed()
    {
      __pbn__DefaultSpindleSpeed = null;
    }

    private double? __pbn__DefaultLinearVelocity;
    [ProtoBuf.ProtoMember(22, Name = @"default_linear_velocity")]
    public double DefaultLinearVelocity
    {
      get { return __pbn__DefaultLinearVelocity ?? default(double); }
      set { __pbn__DefaultLinearVelocity = value; }
    }

    public bool ShouldSerializeDefaultLinearVelocity()
    {
      return __pbn__DefaultLinearVelocity != null;
    }

    public void ResetDefaultLinearVelocity()
    {
      __pbn__DefaultLinearVelocity = null;
    }

    /// <summary>
    /// Unset reads as 0.0, so a consumer cannot tell a missing minimum from a received zero without
    /// calling ShouldSerializeMinVelocity.
    /// </summary>
    private double? __pbn__MinVelocity;
    [ProtoBuf.ProtoMember(23, Name = @"min_velocity")]
    public double MinVelocity
    {
      get { return __pbn__MinVelocity ?? default(double); }
      set { __pbn__MinVelocity = value; }
    }

    public bool ShouldSerializeMinVelocity()
    {
      return __pbn__MinVelocity != null;
    }

    public void ResetMinVelocity()
    {
      __pbn__MinVelocity = null;
    }

    private double? __pbn__MaxLinearVelocity;
    [ProtoBuf.ProtoMember(24, Name = @"max_linear_velocity")]
    public double MaxLinearVelocity
    {
      get { return __pbn__MaxLinearVelocity ?? default(double); }
      set { __pbn__MaxLinearVelocity = value; }
    }

    public bool ShouldSerializeMaxLinearVelocity()
    {
      return __pbn__MaxLinearVelocity != null;
    }

    public void ResetMaxLinearVelocity()
    {
      __pbn__MaxLinearVelocity = null;
    }

    private double? __pbn__MinLinearVelocity;
    [ProtoBuf.ProtoMember(25, Name = @"min_linear_velocity")]
    public double MinLinearVelocity
    {
      get { return __pbn__MinLinearVelocity ?? default(double); }
      set { __pbn__MinLinearVelocity = value; }
    }

    public bool ShouldSerializeMinLinearVelocity()
    {
      return __pbn__MinLinearVelocity != null;
    }

    public void ResetMinLinearVelocity()
    {
      __pbn__MinLinearVelocity = null;
    }

    private double? __pbn__DefaultAngularVelocity;
    [ProtoBuf.ProtoMember(26, Name = @"default_angular_velocity")]
    public double DefaultAngularVelocity
    {
      get { return __pbn__DefaultAngularVelocity ?? default(double); }
      set { __pbn__DefaultAngularVelocity = value; }
    }

    public bool ShouldSerializeDefaultAngularVelocity()
    {
      return __pbn__DefaultAngularVelocity != null;
    }

    public void ResetDefaultAngularVelocity()
    {
      __pbn__DefaultAngularVelocity = null;
    }

    private double? __pbn__MaxAngularVelocity;
    [ProtoBuf.ProtoMember(27, Name = @"max_angular_velocity")]
    public double MaxAngularVelocity
    {
      get { return __pbn__MaxAngularVelocity ?? default(double); }
      set { __pbn__MaxAngularVelocity = value; }
    }

    public bool ShouldSerializeMaxAngularVelocity()
    {
      return __pbn__MaxAngularVelocity != null;
    }

    public void ResetMaxAngularVelocity()
    {
      __pbn__MaxAngularVelocity = null;
    }

    private double? __pbn__MinAngularVelocity;
    [ProtoBuf.ProtoMember(28, Name = @"min_angular_velocity")]
    public double MinAngularVelocity
    {
      get { return __pbn__MinAngularVelocity ?? default(double); }
      set { __pbn__MinAngularVelocity = value; }
    }

    public bool ShouldSerializeMinAngularVelocity()
    {
      return __pbn__MinAngularVelocity != null;
    }

    public void ResetMinAngularVelocity()
    {
      __pbn__MinAngularVelocity = null;
    }

    /// <summary>
    /// Strings use null as the absent marker, so the getter never returns null and an unset field
    /// reads as empty. Assigning null acts like ResetIncrements, while assigning "" marks the field
    /// present and writes an empty string under tag 29.
    /// </summary>
    private string __pbn__Increments;
    [global::System.ComponentModel.DefaultValue("")]
    [ProtoBuf.ProtoMember(29, IsRequired = false, Name = @"increments")]
    public string Increments
    {
      get { return __pbn__Increments ?? ""; }
      set { __pbn__Increments = value; }
    }

    public bool ShouldSerializeIncrements()
    {
      return __pbn__Increments != null;
    }

    public void ResetIncrements()
    {
      __pbn__Increments = null;
    }

    /// <summary>
    /// Same string rule as Increments: null means absent, and the getter substitutes an empty
    /// string.
    /// </summary>
    private string __pbn__Grids;
    [global::System.ComponentModel.DefaultValue("")]
    [ProtoBuf.ProtoMember(30, IsRequired = false, Name = @"grids")]
    public string Grids
    {
      get { return __pbn__Grids ?? ""; }
      set { __pbn__Grids = value; }
    }

    public bool ShouldSerializeGrids()
    {
      return __pbn__Grids != null;
    }

    public void ResetGrids()
    {
      __pbn__Grids = null;
    }

    /// <summary>
    /// Unset reads as false; an explicit Lathe = false is still written because
    /// ShouldSerializeLathe checks presence, not truth.
    /// </summary>
    private bool? __pbn__Lathe;
    [ProtoBuf.ProtoMember(31, Name = @"lathe")]
    public bool Lathe
    {
      get { return __pbn__Lathe ?? default(bool); }
      set { __pbn__Lathe = value; }
    }

    public bool ShouldSerializeLathe()
    {
      return __pbn__Lathe != null;
    }

    public void ResetLathe()
    {
      __pbn__Lathe = null;
    }

    private string __pbn__Geometry;
    [global::System.ComponentModel.DefaultValue("")]
    [ProtoBuf.ProtoMember(32, IsRequired = false, Name = @"geometry")]
    public string Geometry
    {
      get { return __pbn__Geometry ?? ""; }
      set { __pbn__Geometry = value; }
    }

    public bool ShouldSerializeGeometry()
    {
      return __pbn__Geometry != null;
    }

    public void ResetGeometry()
    {
      __pbn__Geometry = null;
    }

    /// <summary>
    /// Unsigned and encoded as a uint32 varint, so no value here is negative; an unset field reads
    /// as 0.
    /// </summary>
    private uint? __pbn__Arcdivision;
    [ProtoBuf.ProtoMember(33, Name = @"arcdivision")]
    public uint Arcdivision
    {
      get { return __pbn__Arcdivision ?? default(uint); }
      set { __pbn__Arcdivision = value; }
    }

    public bool ShouldSerializeArcdivision()
    {
      return __pbn__Arcdivision != null;
    }

    public void ResetArcdivision()
    {
      __pbn__Arcdivision = null;
    }

    /// <summary>
    /// Unset reads as false; as with Lathe, an explicit false still sets presence and is written
    /// under tag 34.
    /// </summary>
    private bool? __pbn__NoForceHoming;
    [ProtoBuf.ProtoMember(34, Name = @"no_force_homing")]
    public bool NoForceHoming
    {
      get { return __pbn__NoForceHoming ?? default(bool); }
      set { __pbn__NoForceHoming = value; }
    }

    public bool ShouldSerializeNoForceHoming()
    {
      return __pbn__NoForceHoming != null;
    }

    public void ResetNoForceHoming()
    {
      __pbn__NoForceHoming = null;
    }

    /// <summary>
    /// Follows the string rule: null is absent and reads as empty, while an empty string that was
    /// assigned is serialized.
    /// </summary>
    private string __pbn__RemotePath;
    [global::System.ComponentModel.DefaultValue("")]
    [ProtoBuf.ProtoMember(35, IsRequired = false, Name = @"remote_path")]
    public string RemotePath
    {
      get { return __pbn__RemotePath ?? ""; }
      set { __pbn__RemotePath = value; }
    }

    public bool ShouldSerializeRemotePath()
    {
      return __pbn__RemotePath != null;
    }

    public void ResetRemotePath()
    {
      __pbn__RemotePath = null;
    }

    /// <summary>
    /// Falls back to TimeUnitsMinute when tag 36 is absent, matching the DefaultValue attribute.
    /// </summary>
    private EmcTimeUnitsType? __pbn__TimeUnits;
    [global::System.ComponentModel.DefaultValue(EmcTimeUnitsType.TimeUnitsMinute)]
    [ProtoBuf.ProtoMember(36, Name = @"time_units")]
    public EmcTimeUnitsType TimeUnits
    {
      get { return __pbn__TimeUnits ?? EmcTimeUnitsType.TimeUnitsMinute; }
      set { __pbn__TimeUnits = value; }
    }

    public bool ShouldSerializeTimeUnits()
    {
      return __pbn__TimeUnits != null;
    }

    public void ResetTimeUnits()
    {
      __pbn__TimeUnits = null;
    }

    /// <summary>
    /// Wire name name at tag 37; the same null-versus-empty rule as the other strings applies.
    /// </summary>
    private string __pbn__Name;
    [global::System.ComponentModel.DefaultValue("")]
    [ProtoBuf.ProtoMember(37, IsRequired = false, Name = @"name")]
    public string Name
    {
      get { return __pbn__Name ?? ""; }
      set { __pbn__Name = value; }
    }

    public bool ShouldSerializeName()
    {
      return __pbn__Name != null;
    }

    public void ResetName()
    {
      __pbn__Name = null;
    }

    /// <summary>
    /// Tag 39 follows user_command's 38; unset reads as AngularUnitsDegrees, as the attribute
    /// declares.
    /// </summary>
    private EmcAngularUnitsType? __pbn__AngularUnits;
    [global::System.ComponentModel.DefaultValue(EmcAngularUnitsType.AngularUnitsDegrees)]
    [ProtoBuf.ProtoMember(39, Name = @"angular_units")]
    public EmcAngularUnitsType AngularUnits
    {
      get { return __pbn__AngularUnits ?? EmcAngularUnitsType.AngularUnitsDegrees; }
      set { __pbn__AngularUnits = value; }
    }

    public bool ShouldSerializeAngularUnits()
    {
      return __pbn__AngularUnits != null;
    }

    public void ResetAngularUnits()
    {
      __pbn__AngularUnits = null;
    }

    /// <summary>
    /// Same extension hook as the two smaller messages; tags a received config message carries
    /// beyond those declared here are held in __pbn__extensionData by protobuf-net instead of being
    /// dropped.
    /// </summary>
    ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    {
      return ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }
  }
}
