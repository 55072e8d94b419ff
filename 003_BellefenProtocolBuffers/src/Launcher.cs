/*
 * Describes launchable configurations as protobuf-net messages. A Launcher holds the process
 * settings and runtime state and nests a LauncherInfo for the machine, a LauncherImage for its
 * picture and a list of StdoutLine entries for output. Scalar members use nullable backing with
 * ShouldSerializeX, so only assigned values are written, while the two nested messages are plain
 * properties that are left out when null. StdoutLine is different: both of its fields are marked
 * required and it has no presence tracking.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// A configuration the controller can launch, with the state and output of its process.
  /// A full update sends every field; an incremental update only the changed ones.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class Launcher : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Keeps wire fields this class does not declare, so they survive a read-and-write round trip.
    /// </summary>
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Index is a signed int here, while EmcCommandParameters.Index is unsigned; an absent index
    /// reads as 0, the same as launcher 0.
    /// </summary>
    private int? __pbn__Index;
    [global::ProtoBuf.ProtoMember(1, Name = @"index")]
    public int Index
    {
      get => __pbn__Index ?? default(int);
      set => __pbn__Index = value;
    }
    public bool ShouldSerializeIndex() => __pbn__Index != null;
    public void ResetIndex() => __pbn__Index = null;

    private string __pbn__Name;
    [global::ProtoBuf.ProtoMember(2, Name = @"name")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Name
    {
      get => __pbn__Name ?? "";
      set => __pbn__Name = value;
    }
    public bool ShouldSerializeName() => __pbn__Name != null;
    public void ResetName() => __pbn__Name = null;

    private string __pbn__Description;
    [global::ProtoBuf.ProtoMember(3, Name = @"description")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Description
    {
      get => __pbn__Description ?? "";
      set => __pbn__Description = value;
    }
    public bool ShouldSerializeDescription() => __pbn__Description != null;
    public void ResetDescription() => __pbn__Description = null;

    /// <summary>
    /// There is no ShouldSerializeInfo: presence is simply Info != null, and an unset Info reads as
    /// null, not as an empty LauncherInfo.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, Name = @"info")]
    public LauncherInfo Info { get; set; }

    private int? __pbn__Priority;
    [global::ProtoBuf.ProtoMember(5, Name = @"priority")]
    public int Priority
    {
      get => __pbn__Priority ?? default(int);
      set => __pbn__Priority = value;
    }
    public bool ShouldSerializePriority() => __pbn__Priority != null;
    public void ResetPriority() => __pbn__Priority = null;

    private bool? __pbn__Running;
    [global::ProtoBuf.ProtoMember(6, Name = @"running")]
    public bool Running
    {
      // Running, Terminating and Returncode read false, false and 0 when absent, which looks the
      // same as a launcher that never ran, so merge them only where ShouldSerializeX is true.
      get => __pbn__Running ?? default(bool);
      set => __pbn__Running = value;
    }
    public bool ShouldSerializeRunning() => __pbn__Running != null;
    public void ResetRunning() => __pbn__Running = null;

    private bool? __pbn__Terminating;
    [global::ProtoBuf.ProtoMember(7, Name = @"terminating")]
    public bool Terminating
    {
      get => __pbn__Terminating ?? default(bool);
      set => __pbn__Terminating = value;
    }
    public bool ShouldSerializeTerminating() => __pbn__Terminating != null;
    public void ResetTerminating() => __pbn__Terminating = null;

    private int? __pbn__Returncode;
    [global::ProtoBuf.ProtoMember(8, Name = @"returncode")]
    public int Returncode
    {
      get => __pbn__Returncode ?? default(int);
      set => __pbn__Returncode = value;
    }
    public bool ShouldSerializeReturncode() => __pbn__Returncode != null;
    public void ResetReturncode() => __pbn__Returncode = null;

    [global::ProtoBuf.ProtoMember(9, Name = @"image")]
    public LauncherImage Image { get; set; }

    /// <summary>
    /// The list has no setter and starts empty; each output entry read from the wire is added to
    /// it, and an empty list writes nothing.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, Name = @"output")]
    public global::System.Collections.Generic.List<StdoutLine> Outputs { get; } = new global::System.Collections.Generic.List<StdoutLine>();

    private string __pbn__Workdir;
    [global::ProtoBuf.ProtoMember(11, Name = @"workdir")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Workdir
    {
      get => __pbn__Workdir ?? "";
      set => __pbn__Workdir = value;
    }
    public bool ShouldSerializeWorkdir() => __pbn__Workdir != null;
    public void ResetWorkdir() => __pbn__Workdir = null;

    /// <summary>
    /// Command and Workdir read as empty strings when absent, and assigning null clears them just
    /// as ResetCommand and ResetWorkdir do.
    /// </summary>
    private string __pbn__Command;
    [global::ProtoBuf.ProtoMember(12, Name = @"command")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Command
    {
      get => __pbn__Command ?? "";
      set => __pbn__Command = value;
    }
    public bool ShouldSerializeCommand() => __pbn__Command != null;
    public void ResetCommand() => __pbn__Command = null;

    private bool? __pbn__Shell;
    [global::ProtoBuf.ProtoMember(13, Name = @"shell")]
    public bool Shell
    {
      get => __pbn__Shell ?? default(bool);
      set => __pbn__Shell = value;
    }
    public bool ShouldSerializeShell() => __pbn__Shell != null;
    public void ResetShell() => __pbn__Shell = null;
  }

  /// <summary>
  /// The machine a launcher is for.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class LauncherInfo : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// LauncherInfo follows the same pattern; an instance with nothing set still serializes to an
    /// empty sub-message, which differs on the wire from Info being null.
    /// </summary>
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Each of the four machine strings reads as "" when unset, so an empty Type cannot show
    /// whether the field was sent; use ShouldSerializeType for that.
    /// </summary>
    private string __pbn__Type;
    [global::ProtoBuf.ProtoMember(1, Name = @"type")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Type
    {
      get => __pbn__Type ?? "";
      set => __pbn__Type = value;
    }
    public bool ShouldSerializeType() => __pbn__Type != null;
    public void ResetType() => __pbn__Type = null;

    private string __pbn__Manufacturer;
    [global::ProtoBuf.ProtoMember(2, Name = @"manufacturer")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Manufacturer
    {
      get => __pbn__Manufacturer ?? "";
      set => __pbn__Manufacturer = value;
    }
    public bool ShouldSerializeManufacturer() => __pbn__Manufacturer != null;
    public void ResetManufacturer() => __pbn__Manufacturer = null;

    private string __pbn__Model;
    [global::ProtoBuf.ProtoMember(3, Name = @"model")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Model
    {
      get => __pbn__Model ?? "";
      set => __pbn__Model = value;
    }
    public bool ShouldSerializeModel() => __pbn__Model != null;
    public void ResetModel() => __pbn__Model = null;

    private string __pbn__Variant;
    [global::ProtoBuf.ProtoMember(4, Name = @"variant")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Variant
    {
      get => __pbn__Variant ?? "";
      set => __pbn__Variant = value;
    }
    public bool ShouldSerializeVariant() => __pbn__Variant != null;
    public void ResetVariant() => __pbn__Variant = null;
  }

  /// <summary>
  /// A launcher's picture: file name and content.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class LauncherImage : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Name is field 1 and Blob is field 3; no member uses 2, so a field 2 on the wire goes to the
    /// extension data.
    /// </summary>
    private string __pbn__Name;
    [global::ProtoBuf.ProtoMember(1, Name = @"name")]
    [global::System.ComponentModel.DefaultValue("")]
    public string Name
    {
      get => __pbn__Name ?? "";
      set => __pbn__Name = value;
    }
    public bool ShouldSerializeName() => __pbn__Name != null;
    public void ResetName() => __pbn__Name = null;

    private byte[] __pbn__Blob;
    [global::ProtoBuf.ProtoMember(3, Name = @"blob")]
    public byte[] Blob
    {
      // Unlike the string members, Blob has no fallback: an unset image returns null, so callers
      // must test for null before reading its length.
      get => __pbn__Blob;
      set => __pbn__Blob = value;
    }
    public bool ShouldSerializeBlob() => __pbn__Blob != null;
    public void ResetBlob() => __pbn__Blob = null;
  }

  /// <summary>
  /// One numbered line of a launched process's output.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class StdoutLine : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// IsRequired makes protobuf-net write Index even when it is 0, and with no nullable backing
    /// every output line carries its number.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, Name = @"index", IsRequired = true)]
    public int Index { get; set; }

    /// <summary>
    /// Line is also marked required but is a plain string property with no fallback, so a Line that
    /// was never assigned stays null.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, Name = @"line", IsRequired = true)]
    public string Line { get; set; }
  }
}
