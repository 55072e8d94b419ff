/*
 * Declares message types for protobuf-net that have no members of their own. Each implements
 * IExtensible by handing its single private extension field to ProtoBuf.Extensible, so a decode
 * stores every field of the message as unknown data and an encode writes that data back. Fields
 * can still be read or written by tag through the Extensible helpers; none of them is exposed as a
 * property.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// Carried in a Container; this client reads none of its fields, which a decode keeps as
  /// extension data.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajSetG5x : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Stays null until protobuf-net or an Extensible call first asks for storage with
    /// createIfMissing set.
    /// </summary>
    private global::ProtoBuf.IExtension __pbn__extensionData;
    /// <summary>
    /// Explicit implementation, reachable only through an IExtensible reference; with
    /// createIfMissing false it returns null when nothing has been stored.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// A freshly constructed EmcTrajSetG92 holds no extension data, so it serialises to an empty
  /// message.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajSetG92 : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// A decoded EmcTrajSetRotation keeps its bytes, so ProtoSerialize after ProtoDeserialize writes
  /// them back.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajSetRotation : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcTrajLinearMove's fields can be read by tag with ProtoBuf.Extensible.GetValue on this
  /// instance.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajLinearMove : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// Each EmcTrajProbe instance keeps its unknown fields in its own field, shared with no other
  /// instance.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajProbe : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// With no declared members, EmcTrajCircularMove carries nothing protobuf-net can check; any
  /// field decodes.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajCircularMove : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcTrajRigidTap decodes whatever tags arrive and keeps them as extension data.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajRigidTap : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// Values can be added to EmcTrajSetTermCond with ProtoBuf.Extensible.AppendValue before it is
  /// serialised.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajSetTermCond : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcTrajSetSpindlesync exposes its data only through the IExtensible interface.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajSetSpindlesync : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// An EmcTrajDelay built in code and serialised without extension data writes zero bytes.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajDelay : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// Decoding EmcSpindleOn keeps its fields as extension data for a later encode.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcSpindleOn : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcSpindleSpeed's tags are reachable only through the Extensible helpers.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcSpindleSpeed : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// Unknown data of EmcSpindleOrient stays attached to the instance it was decoded into.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcSpindleOrient : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcSpindleWaitOrientComplete decodes any tag without error, having no field declared.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcSpindleWaitOrientComplete : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// The fields of EmcToolSetOffset survive a decode and re-encode as stored extension data.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcToolSetOffset : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcTrajSetOffset follows the same pattern; read its values by tag through Extensible.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajSetOffset : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// A new EmcToolPrepare has null extension storage until a value is written.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcToolPrepare : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcToolSetNumber's extension storage is created the first time a value is written.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcToolSetNumber : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcTrajSetFoEnable keeps every received field as extension data.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajSetFoEnable : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// Re-encoding a decoded EmcTrajSetSoEnable reproduces the fields it was given.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajSetSoEnable : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcTrajSetFhEnable exposes no property; tags are read through the Extensible helpers.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcTrajSetFhEnable : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcMotionAdaptive decodes any tag into its own extension storage.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcMotionAdaptive : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// A decoded EmcOperatorDisplay holds its fields only as extension data.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcOperatorDisplay : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// Text carried by EmcOperatorText is reachable only by tag through Extensible.GetValue.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcOperatorText : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcOperatorError declares no fields, so every value it carries is kept as extension data.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcOperatorError : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcMotionSetDout keeps received data per instance and writes it back on encode.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcMotionSetDout : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcMotionSetAout decodes any tag without a declared member to check it against.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcMotionSetAout : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcAuxInputWait holds what it received as extension data until it is serialised again.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcAuxInputWait : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcExecPluginCall keeps its fields as extension data, readable by tag.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcExecPluginCall : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }

  /// <summary>
  /// EmcIoPluginCall follows the same pattern; its unknown fields travel with the instance through
  /// decode and re-encode.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EmcIoPluginCall : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension __pbn__extensionData;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
  }
}
