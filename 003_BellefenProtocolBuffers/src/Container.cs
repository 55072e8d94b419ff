/*
 * Describes one protocol-buffer message for protobuf-net. It carries a required type tag plus any
 * mix of repeated collections, optional scalars, raw byte payloads and nested message bodies.
 * protobuf-net reads and writes each member by its numeric tag, so property names and Name strings
 * never appear in the binary encoding. Optional scalars share one pattern: a nullable backing
 * field records whether the value is present, and the getter falls back to a default when it is
 * not. ShouldSerialize and Reset methods, found by naming convention, report and clear that
 * presence. Tags read from the wire that the class does not declare are kept in extension data and
 * written back out.
 */
namespace Bellefen.ProtocolBuffers
{
  /// <summary>
  /// ProtoContract without ImplicitFields means only members with a ProtoMember attribute are
  /// serialized, so a new property added without one never reaches the wire.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class Container : global::ProtoBuf.IExtensible
  {
        /// <summary>
        /// Holds fields whose tags this class does not declare. It stays null until protobuf-net
        /// asks for it with createIfMissing set to true, so a container built in code and never
        /// deserialized carries no extension storage.
        /// </summary>
        private global::ProtoBuf.IExtension __pbn__extensionData;
        /// <summary>
        /// Explicit interface implementation, so the hook is not on the public surface.
        /// GetExtensionObject creates the store through the ref only when asked to; otherwise it
        /// returns the current one, which may still be null.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

      /// <summary>
      /// IsRequired makes protobuf-net always write this tag, even when it still holds the
      /// initializer value MtRtmessage. Changing this or any other tag number makes earlier encoded
      /// containers decode into the wrong member or into extension data.
      /// </summary>
      [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"type")]
      public Bellefen.ProtocolBuffers.ContainerType Type { get; set; } = Bellefen.ProtocolBuffers.ContainerType.MtRtmessage;

      /// <summary>
      /// Repeated members are get-only and created with the instance, so they are never null, and
      /// an empty list writes nothing. Decoding adds elements to whatever the list already holds,
      /// so decoding into a reused instance appends rather than replaces.
      /// </summary>
      [global::ProtoBuf.ProtoMember(8, Name = @"preview")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Preview> Previews { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Preview>();

      /// <summary>
      /// Each string goes out as its own length-prefixed entry under tag 68, in list order, and
      /// decoding restores that order.
      /// </summary>
      [global::ProtoBuf.ProtoMember(68, Name = @"note")]
      public System.Collections.Generic.List<string> Notes { get; } = new System.Collections.Generic.List<string>();

      [global::ProtoBuf.ProtoMember(85, Name = @"value")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Value> Values { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Value>();

      [global::ProtoBuf.ProtoMember(88, Name = @"service_announcement")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.ServiceAnnouncement> ServiceAnnouncements { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.ServiceAnnouncement>();

      /// <summary>
      /// Tags need only be unique across the class, not consecutive or in declaration order. Here
      /// 100 comes before 2 and 3, and the numbers 85, 88 and 100 leave gaps that no member uses.
      /// </summary>
      [global::ProtoBuf.ProtoMember(100, Name = @"comp")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Component> Comps { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Component>();

      /// <summary>
      /// Tags 1 to 15 encode their key in one byte and tags 16 to 2047 in two. This repeated field
      /// with tag 2 therefore costs one key byte per element, while Comps with tag 100 costs two.
      /// </summary>
      [global::ProtoBuf.ProtoMember(2, Name = @"pin")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Pin> Pins { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Pin>();

      [global::ProtoBuf.ProtoMember(3, Name = @"signal")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Signal> Signals { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Signal>();

      [global::ProtoBuf.ProtoMember(103, Name = @"param")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Param> Params { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Param>();

      [global::ProtoBuf.ProtoMember(104, Name = @"thread")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Thread> Threads { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Thread>();

      [global::ProtoBuf.ProtoMember(105, Name = @"ring")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Ring> Rings { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Ring>();

      [global::ProtoBuf.ProtoMember(106, Name = @"group")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Group> Groups { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Group>();

      [global::ProtoBuf.ProtoMember(107, Name = @"member")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Member> Members { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Member>();

      [global::ProtoBuf.ProtoMember(108, Name = @"function")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Function> Functions { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Function>();

      [global::ProtoBuf.ProtoMember(110, Name = @"vtable")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Vtable> Vtables { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Vtable>();

      [global::ProtoBuf.ProtoMember(111, Name = @"inst")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Inst> Insts { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Inst>();

      [global::ProtoBuf.ProtoMember(120, Name = @"app")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Application> Apps { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Application>();

      [global::ProtoBuf.ProtoMember(130, Name = @"launcher")]
      public System.Collections.Generic.List<Bellefen.ProtocolBuffers.Launcher> Launchers { get; } = new System.Collections.Generic.List<Bellefen.ProtocolBuffers.Launcher>();

      /// <summary>
      /// Null means the value was never set or was reset. This is the only way to tell absence
      /// apart from an explicit zero.
      /// </summary>
      private long? __pbn__Tsc;
      /// <summary>
      /// FixedSize writes the long as eight raw bytes instead of a varint. Setting Tsc to 1 costs
      /// eight bytes rather than one, while a very large or negative value also costs eight instead
      /// of up to ten.
      /// </summary>
      [global::ProtoBuf.ProtoMember(7, Name = @"tsc", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
      public long Tsc
      {
          // An unset value reads as 0, the same as an explicit 0. Callers who need the difference
          // must check ShouldSerializeTsc.
          get => __pbn__Tsc ?? default(long);
          set => __pbn__Tsc = value;
      }
      /// <summary>
      /// protobuf-net calls this before writing the member, and presence decides, not the value.
      /// After Tsc = 0 the method returns true and the zero is encoded.
      /// </summary>
      public bool ShouldSerializeTsc() => __pbn__Tsc != null;
      /// <summary>
      /// Returns the member to unset: the getter yields 0 again and tag 7 is left out of the next
      /// encoding.
      /// </summary>
      public void ResetTsc() => __pbn__Tsc = null;

      [global::ProtoBuf.ProtoMember(9, Name = @"motcmd")]
      public Bellefen.ProtocolBuffers.MotionCommand Motcmd { get; set; }

      [global::ProtoBuf.ProtoMember(10, Name = @"motstat")]
      public Bellefen.ProtocolBuffers.MotionStatus Motstat { get; set; }

      /// <summary>
      /// For byte arrays, null means absent. A zero-length array counts as present and is written
      /// as tag 11 followed by a zero length.
      /// </summary>
      private byte[] __pbn__LegacyMotcmd;
      [global::ProtoBuf.ProtoMember(11, Name = @"legacy_motcmd")]
      public byte[] LegacyMotcmd
      {
          // Returns the stored array itself, so changing its bytes after assignment changes what a
          // later serialization writes.
          get => __pbn__LegacyMotcmd;
          set => __pbn__LegacyMotcmd = value;
      }
      /// <summary>
      /// Presence here is the reference alone; the array's length is never consulted.
      /// </summary>
      public bool ShouldSerializeLegacyMotcmd() => __pbn__LegacyMotcmd != null;
      public void ResetLegacyMotcmd() => __pbn__LegacyMotcmd = null;

      private byte[] __pbn__LegacyMotstat;
      [global::ProtoBuf.ProtoMember(12, Name = @"legacy_motstat")]
      public byte[] LegacyMotstat
      {
          get => __pbn__LegacyMotstat;
          set => __pbn__LegacyMotstat = value;
      }
      public bool ShouldSerializeLegacyMotstat() => __pbn__LegacyMotstat != null;
      public void ResetLegacyMotstat() => __pbn__LegacyMotstat = null;

      [global::ProtoBuf.ProtoMember(13, Name = @"rtapi_message")]
      public Bellefen.ProtocolBuffers.RTAPIMessage RtapiMessage { get; set; }

      [global::ProtoBuf.ProtoMember(14, Name = @"task_reply")]
      public Bellefen.ProtocolBuffers.TaskReply TaskReply { get; set; }

      [global::ProtoBuf.ProtoMember(15, Name = @"ticket_update")]
      public Bellefen.ProtocolBuffers.TicketUpdate TicketUpdate { get; set; }

      /// <summary>
      /// Same byte-array pattern. The bytes are passed through as they are, with no parsing or
      /// length limit in this class.
      /// </summary>
      private byte[] __pbn__Syslog;
      [global::ProtoBuf.ProtoMember(18, Name = @"syslog")]
      public byte[] Syslog
      {
          get => __pbn__Syslog;
          set => __pbn__Syslog = value;
      }
      public bool ShouldSerializeSyslog() => __pbn__Syslog != null;
      public void ResetSyslog() => __pbn__Syslog = null;

      private byte[] __pbn__LegacyNml;
      [global::ProtoBuf.ProtoMember(19, Name = @"legacy_nml")]
      public byte[] LegacyNml
      {
          get => __pbn__LegacyNml;
          set => __pbn__LegacyNml = value;
      }
      public bool ShouldSerializeLegacyNml() => __pbn__LegacyNml != null;
      public void ResetLegacyNml() => __pbn__LegacyNml = null;

      private byte[] __pbn__LegacyMotconfig;
      [global::ProtoBuf.ProtoMember(20, Name = @"legacy_motconfig")]
      public byte[] LegacyMotconfig
      {
          get => __pbn__LegacyMotconfig;
          set => __pbn__LegacyMotconfig = value;
      }
      public bool ShouldSerializeLegacyMotconfig() => __pbn__LegacyMotconfig != null;
      public void ResetLegacyMotconfig() => __pbn__LegacyMotconfig = null;

      /// <summary>
      /// int members use protobuf varint encoding. Under that encoding a negative value such as -1
      /// takes ten bytes, while 0 to 127 take one.
      /// </summary>
      private int? __pbn__TvSec;
      [global::ProtoBuf.ProtoMember(21, Name = @"tv_sec")]
      public int TvSec
      {
          get => __pbn__TvSec ?? default(int);
          set => __pbn__TvSec = value;
      }
      public bool ShouldSerializeTvSec() => __pbn__TvSec != null;
      public void ResetTvSec() => __pbn__TvSec = null;

      /// <summary>
      /// Stored separately from TvSec. Nothing here checks that the two are set together or that
      /// this value falls in any range.
      /// </summary>
      private int? __pbn__TvNsec;
      [global::ProtoBuf.ProtoMember(22, Name = @"tv_nsec")]
      public int TvNsec
      {
          get => __pbn__TvNsec ?? default(int);
          set => __pbn__TvNsec = value;
      }
      public bool ShouldSerializeTvNsec() => __pbn__TvNsec != null;
      public void ResetTvNsec() => __pbn__TvNsec = null;

      /// <summary>
      /// Assigning null through the setter clears presence just like ResetTopic. Assigning "" marks
      /// the member present and writes an empty string under tag 23.
      /// </summary>
      private string __pbn__Topic;
      [global::ProtoBuf.ProtoMember(23, Name = @"topic")]
      [global::System.ComponentModel.DefaultValue("")]
      public string Topic
      {
          // Falls back to "", matching the DefaultValue attribute. A caller reading Topic cannot
          // tell unset from empty without ShouldSerializeTopic.
          get => __pbn__Topic ?? "";
          set => __pbn__Topic = value;
      }
      public bool ShouldSerializeTopic() => __pbn__Topic != null;
      public void ResetTopic() => __pbn__Topic = null;

      /// <summary>
      /// Explicit false and unset both read as false. Only an explicit assignment, including of
      /// false, makes tag 24 appear on the wire.
      /// </summary>
      private bool? __pbn__ReplyRequired;
      [global::ProtoBuf.ProtoMember(24, Name = @"reply_required")]
      public bool ReplyRequired
      {
          get => __pbn__ReplyRequired ?? default(bool);
          set => __pbn__ReplyRequired = value;
      }
      public bool ShouldSerializeReplyRequired() => __pbn__ReplyRequired != null;
      public void ResetReplyRequired() => __pbn__ReplyRequired = null;

      /// <summary>
      /// Enum members follow the same presence pattern. When unset the getter yields InterpIdle,
      /// the same value named by DefaultValue, yet an explicit InterpIdle is still written because
      /// the backing field is non-null.
      /// </summary>
      private Bellefen.ProtocolBuffers.InterpreterStateType? __pbn__InterpState;
      [global::ProtoBuf.ProtoMember(25, Name = @"interp_state")]
      [global::System.ComponentModel.DefaultValue(Bellefen.ProtocolBuffers.InterpreterStateType.InterpIdle)]
      public Bellefen.ProtocolBuffers.InterpreterStateType InterpState
      {
          get => __pbn__InterpState ?? Bellefen.ProtocolBuffers.InterpreterStateType.InterpIdle;
          set => __pbn__InterpState = value;
      }
      public bool ShouldSerializeInterpState() => __pbn__InterpState != null;
      public void ResetInterpState() => __pbn__InterpState = null;

      /// <summary>
      /// Same string pattern as Topic: null is absent, "" is present and empty, and the getter
      /// never returns null.
      /// </summary>
      private string __pbn__InterpName;
      [global::ProtoBuf.ProtoMember(26, Name = @"interp_name")]
      [global::System.ComponentModel.DefaultValue("")]
      public string InterpName
      {
          get => __pbn__InterpName ?? "";
          set => __pbn__InterpName = value;
      }
      public bool ShouldSerializeInterpName() => __pbn__InterpName != null;
      public void ResetInterpName() => __pbn__InterpName = null;

      /// <summary>
      /// Plain optional int, encoded as a varint under tag 30 whenever it has been assigned.
      /// </summary>
      private int? __pbn__Rsvp;
      [global::ProtoBuf.ProtoMember(30, Name = @"rsvp")]
      public int Rsvp
      {
          get => __pbn__Rsvp ?? default(int);
          set => __pbn__Rsvp = value;
      }
      public bool ShouldSerializeRsvp() => __pbn__Rsvp != null;
      public void ResetRsvp() => __pbn__Rsvp = null;

      /// <summary>
      /// Uses the same enum as Type but is optional. When unset it reads as MtRtmessage, which is
      /// also Type's initial value, so ShouldSerializeInReplyTo is the only check that it was
      /// actually set.
      /// </summary>
      private Bellefen.ProtocolBuffers.ContainerType? __pbn__InReplyTo;
      [global::ProtoBuf.ProtoMember(33, Name = @"in_reply_to")]
      [global::System.ComponentModel.DefaultValue(Bellefen.ProtocolBuffers.ContainerType.MtRtmessage)]
      public Bellefen.ProtocolBuffers.ContainerType InReplyTo
      {
          get => __pbn__InReplyTo ?? Bellefen.ProtocolBuffers.ContainerType.MtRtmessage;
          set => __pbn__InReplyTo = value;
      }
      public bool ShouldSerializeInReplyTo() => __pbn__InReplyTo != null;
      public void ResetInReplyTo() => __pbn__InReplyTo = null;

      /// <summary>
      /// When unset it reads as UninitializedStatus. An explicit UninitializedStatus is still
      /// encoded because presence, not value, decides.
      /// </summary>
      private Bellefen.ProtocolBuffers.RcsStatus? __pbn__RcsStatus;
      [global::ProtoBuf.ProtoMember(35, Name = @"rcs_status")]
      [global::System.ComponentModel.DefaultValue(Bellefen.ProtocolBuffers.RcsStatus.UninitializedStatus)]
      public Bellefen.ProtocolBuffers.RcsStatus RcsStatus
      {
          get => __pbn__RcsStatus ?? Bellefen.ProtocolBuffers.RcsStatus.UninitializedStatus;
          set => __pbn__RcsStatus = value;
      }
      public bool ShouldSerializeRcsStatus() => __pbn__RcsStatus != null;
      public void ResetRcsStatus() => __pbn__RcsStatus = null;

      /// <summary>
      /// When unset it reads as Enqueued; otherwise it follows the enum pattern of InterpState.
      /// </summary>
      private Bellefen.ProtocolBuffers.StatusType? __pbn__Status;
      [global::ProtoBuf.ProtoMember(40, Name = @"status")]
      [global::System.ComponentModel.DefaultValue(Bellefen.ProtocolBuffers.StatusType.Enqueued)]
      public Bellefen.ProtocolBuffers.StatusType Status
      {
          get => __pbn__Status ?? Bellefen.ProtocolBuffers.StatusType.Enqueued;
          set => __pbn__Status = value;
      }
      public bool ShouldSerializeStatus() => __pbn__Status != null;
      public void ResetStatus() => __pbn__Status = null;

      /// <summary>
      /// Serial, ReplySerial, Ticket, ReplyTicket, Sequence and Credit are independent optional
      /// ints. The class assigns none of them and links none to another.
      /// </summary>
      private int? __pbn__Serial;
      [global::ProtoBuf.ProtoMember(45, Name = @"serial")]
      public int Serial
      {
          get => __pbn__Serial ?? default(int);
          set => __pbn__Serial = value;
      }
      public bool ShouldSerializeSerial() => __pbn__Serial != null;
      public void ResetSerial() => __pbn__Serial = null;

      private int? __pbn__ReplySerial;
      [global::ProtoBuf.ProtoMember(50, Name = @"reply_serial")]
      public int ReplySerial
      {
          get => __pbn__ReplySerial ?? default(int);
          set => __pbn__ReplySerial = value;
      }
      public bool ShouldSerializeReplySerial() => __pbn__ReplySerial != null;
      public void ResetReplySerial() => __pbn__ReplySerial = null;

      private int? __pbn__Ticket;
      [global::ProtoBuf.ProtoMember(55, Name = @"ticket")]
      public int Ticket
      {
          get => __pbn__Ticket ?? default(int);
          set => __pbn__Ticket = value;
      }
      public bool ShouldSerializeTicket() => __pbn__Ticket != null;
      public void ResetTicket() => __pbn__Ticket = null;

      private int? __pbn__ReplyTicket;
      [global::ProtoBuf.ProtoMember(60, Name = @"reply_ticket")]
      public int ReplyTicket
      {
          get => __pbn__ReplyTicket ?? default(int);
          set => __pbn__ReplyTicket = value;
      }
      public bool ShouldSerializeReplyTicket() => __pbn__ReplyTicket != null;
      public void ResetReplyTicket() => __pbn__ReplyTicket = null;

      /// <summary>
      /// Varint int like the others. A value of 300, for example, takes two bytes after the
      /// one-byte key, because tag 62 is below 16? No: tag 62 is above 15, so its key takes two
      /// bytes.
      /// </summary>
      private int? __pbn__Sequence;
      [global::ProtoBuf.ProtoMember(62, Name = @"sequence")]
      public int Sequence
      {
          get => __pbn__Sequence ?? default(int);
          set => __pbn__Sequence = value;
      }
      public bool ShouldSerializeSequence() => __pbn__Sequence != null;
      public void ResetSequence() => __pbn__Sequence = null;

      private int? __pbn__Credit;
      [global::ProtoBuf.ProtoMember(65, Name = @"credit")]
      public int Credit
      {
          get => __pbn__Credit ?? default(int);
          set => __pbn__Credit = value;
      }
      public bool ShouldSerializeCredit() => __pbn__Credit != null;
      public void ResetCredit() => __pbn__Credit = null;

      /// <summary>
      /// Plain optional int. The class puts no lower bound on it, so a negative value would take
      /// the ten-byte varint form.
      /// </summary>
      private int? __pbn__LineNumber;
      [global::ProtoBuf.ProtoMember(66, Name = @"line_number")]
      public int LineNumber
      {
          get => __pbn__LineNumber ?? default(int);
          set => __pbn__LineNumber = value;
      }
      public bool ShouldSerializeLineNumber() => __pbn__LineNumber != null;
      public void ResetLineNumber() => __pbn__LineNumber = null;

      /// <summary>
      /// Same string presence pattern. Tag 67 lies among the numeric members and beside the
      /// repeated Notes at 68.
      /// </summary>
      private string __pbn__Name;
      [global::ProtoBuf.ProtoMember(67, Name = @"name")]
      [global::System.ComponentModel.DefaultValue("")]
      public string Name
      {
          get => __pbn__Name ?? "";
          set => __pbn__Name = value;
      }
      public bool ShouldSerializeName() => __pbn__Name != null;
      public void ResetName() => __pbn__Name = null;

      /// <summary>
      /// Optional int whose unset reading is 0, indistinguishable from an explicit 0 without
      /// ShouldSerializeRetcode.
      /// </summary>
      private int? __pbn__Retcode;
      [global::ProtoBuf.ProtoMember(69, Name = @"retcode")]
      public int Retcode
      {
          get => __pbn__Retcode ?? default(int);
          set => __pbn__Retcode = value;
      }
      public bool ShouldSerializeRetcode() => __pbn__Retcode != null;
      public void ResetRetcode() => __pbn__Retcode = null;

      /// <summary>
      /// Accepts an array of any length; neither the setter nor serialization checks the size.
      /// </summary>
      private byte[] __pbn__Uuid;
      [global::ProtoBuf.ProtoMember(72, Name = @"uuid")]
      public byte[] Uuid
      {
          get => __pbn__Uuid;
          set => __pbn__Uuid = value;
      }
      public bool ShouldSerializeUuid() => __pbn__Uuid != null;
      public void ResetUuid() => __pbn__Uuid = null;

      /// <summary>
      /// Same bool pattern as ReplyRequired: false reads the same whether assigned or never set.
      /// </summary>
      private bool? __pbn__Trace;
      [global::ProtoBuf.ProtoMember(75, Name = @"trace")]
      public bool Trace
      {
          get => __pbn__Trace ?? default(bool);
          set => __pbn__Trace = value;
      }
      public bool ShouldSerializeTrace() => __pbn__Trace != null;
      public void ResetTrace() => __pbn__Trace = null;

      /// <summary>
      /// Plain optional int under tag 77, with the same presence methods as the other ints.
      /// </summary>
      private int? __pbn__Instance;
      [global::ProtoBuf.ProtoMember(77, Name = @"instance")]
      public int Instance
      {
          get => __pbn__Instance ?? default(int);
          set => __pbn__Instance = value;
      }
      public bool ShouldSerializeInstance() => __pbn__Instance != null;
      public void ResetInstance() => __pbn__Instance = null;

      /// <summary>
      /// Message-typed and null when absent. Tag 86 sits between Values at 85 and LogMessage at 87,
      /// which is declared further down.
      /// </summary>
      [global::ProtoBuf.ProtoMember(86, Name = @"rtapicmd")]
      public Bellefen.ProtocolBuffers.RTAPICommand Rtapicmd { get; set; }

      [global::ProtoBuf.ProtoMember(109, Name = @"pparams")]
      public Bellefen.ProtocolBuffers.ProtocolParameters Pparams { get; set; }

      /// <summary>
      /// Declared after tag 109 but numbered 131. Declaration order has no effect on the tags, and
      /// tag 131 needs a two-byte key.
      /// </summary>
      private int? __pbn__Index;
      [global::ProtoBuf.ProtoMember(131, Name = @"index")]
      public int Index
      {
          get => __pbn__Index ?? default(int);
          set => __pbn__Index = value;
      }
      public bool ShouldSerializeIndex() => __pbn__Index != null;
      public void ResetIndex() => __pbn__Index = null;

      /// <summary>
      /// Declared out of numeric order with tag 87. Only the number ties it to the wire.
      /// </summary>
      [global::ProtoBuf.ProtoMember(87, Name = @"log_message")]
      public Bellefen.ProtocolBuffers.LogMessage LogMessage { get; set; }

      /// <summary>
      /// The nested bodies from here on are independent properties. Nothing in the class stops
      /// several being set at once, and every non-null one is encoded.
      /// </summary>
      [global::ProtoBuf.ProtoMember(200, Name = @"tpexecute")]
      public Bellefen.ProtocolBuffers.TaskPlanExecute Tpexecute { get; set; }

      [global::ProtoBuf.ProtoMember(201, Name = @"tpblockdelete")]
      public Bellefen.ProtocolBuffers.TaskPlanBlockDelete Tpblockdelete { get; set; }

      [global::ProtoBuf.ProtoMember(202, Name = @"tpoptionalstop")]
      public Bellefen.ProtocolBuffers.TaskPlanOptionalStop Tpoptionalstop { get; set; }

      [global::ProtoBuf.ProtoMember(203, Name = @"tpopen")]
      public Bellefen.ProtocolBuffers.TaskPlanOpen Tpopen { get; set; }

      /// <summary>
      /// Tag 210 is the last of the 200-range members. Tags 204 to 209 are unused, so such a tag
      /// read from the wire ends up in extension data.
      /// </summary>
      [global::ProtoBuf.ProtoMember(210, Name = @"taskplan_reply")]
      public Bellefen.ProtocolBuffers.TaskPlanReply TaskplanReply { get; set; }
      /// <summary>
      /// The members from 300 to 590 step by ten. A decoded tag in between, such as 305, matches no
      /// member and is kept in extension data.
      /// </summary>
      [global::ProtoBuf.ProtoMember(300, Name = @"traj_set_g5x")]
      public Bellefen.ProtocolBuffers.EmcTrajSetG5x TrajSetG5x { get; set; }

      [global::ProtoBuf.ProtoMember(310, Name = @"traj_set_g92")]
      public Bellefen.ProtocolBuffers.EmcTrajSetG92 TrajSetG92 { get; set; }

      [global::ProtoBuf.ProtoMember(320, Name = @"traj_set_rotation")]
      public Bellefen.ProtocolBuffers.EmcTrajSetRotation TrajSetRotation { get; set; }

      [global::ProtoBuf.ProtoMember(330, Name = @"traj_linear_move")]
      public Bellefen.ProtocolBuffers.EmcTrajLinearMove TrajLinearMove { get; set; }

      [global::ProtoBuf.ProtoMember(340, Name = @"traj_probe")]
      public Bellefen.ProtocolBuffers.EmcTrajProbe TrajProbe { get; set; }

      [global::ProtoBuf.ProtoMember(350, Name = @"traj_circular_move")]
      public Bellefen.ProtocolBuffers.EmcTrajCircularMove TrajCircularMove { get; set; }

      [global::ProtoBuf.ProtoMember(360, Name = @"traj_rigid_tap")]
      public Bellefen.ProtocolBuffers.EmcTrajRigidTap TrajRigidTap { get; set; }

      [global::ProtoBuf.ProtoMember(370, Name = @"traj_set_term_cond")]
      public Bellefen.ProtocolBuffers.EmcTrajSetTermCond TrajSetTermCond { get; set; }

      [global::ProtoBuf.ProtoMember(380, Name = @"traj_set_spindlesync")]
      public Bellefen.ProtocolBuffers.EmcTrajSetSpindlesync TrajSetSpindlesync { get; set; }

      [global::ProtoBuf.ProtoMember(390, Name = @"traj_delay")]
      public Bellefen.ProtocolBuffers.EmcTrajDelay TrajDelay { get; set; }

      [global::ProtoBuf.ProtoMember(400, Name = @"spindle_on")]
      public Bellefen.ProtocolBuffers.EmcSpindleOn SpindleOn { get; set; }

      [global::ProtoBuf.ProtoMember(410, Name = @"spindle_speed")]
      public Bellefen.ProtocolBuffers.EmcSpindleSpeed SpindleSpeed { get; set; }

      [global::ProtoBuf.ProtoMember(420, Name = @"spindle_orient")]
      public Bellefen.ProtocolBuffers.EmcSpindleOrient SpindleOrient { get; set; }

      [global::ProtoBuf.ProtoMember(430, Name = @"spindle_wait_orient_complete")]
      public Bellefen.ProtocolBuffers.EmcSpindleWaitOrientComplete SpindleWaitOrientComplete { get; set; }

      /// <summary>
      /// The Name string labels the member only for schema or name-based output. The binary
      /// encoding uses tag 440 alone.
      /// </summary>
      [global::ProtoBuf.ProtoMember(440, Name = @"tool_set_offet")]
      public Bellefen.ProtocolBuffers.EmcToolSetOffset ToolSetOffet { get; set; }

      [global::ProtoBuf.ProtoMember(450, Name = @"traj_set_offset")]
      public Bellefen.ProtocolBuffers.EmcTrajSetOffset TrajSetOffset { get; set; }

      [global::ProtoBuf.ProtoMember(460, Name = @"tool_prepare")]
      public Bellefen.ProtocolBuffers.EmcToolPrepare ToolPrepare { get; set; }

      [global::ProtoBuf.ProtoMember(470, Name = @"tool_set_number")]
      public Bellefen.ProtocolBuffers.EmcToolSetNumber ToolSetNumber { get; set; }

      [global::ProtoBuf.ProtoMember(480, Name = @"traj_set_fo_enable")]
      public Bellefen.ProtocolBuffers.EmcTrajSetFoEnable TrajSetFoEnable { get; set; }

      [global::ProtoBuf.ProtoMember(490, Name = @"traj_set_so_enable")]
      public Bellefen.ProtocolBuffers.EmcTrajSetSoEnable TrajSetSoEnable { get; set; }

      /// <summary>
      /// Like every nested member, it is written only when non-null. If the tag appears twice on
      /// the wire, protobuf merges the second occurrence into the first.
      /// </summary>
      [global::ProtoBuf.ProtoMember(500, Name = @"traj_set_fh_enable")]
      public Bellefen.ProtocolBuffers.EmcTrajSetFhEnable TrajSetFhEnable { get; set; }

      [global::ProtoBuf.ProtoMember(510, Name = @"motion_adaptive")]
      public Bellefen.ProtocolBuffers.EmcMotionAdaptive MotionAdaptive { get; set; }

      [global::ProtoBuf.ProtoMember(520, Name = @"operator_display")]
      public Bellefen.ProtocolBuffers.EmcOperatorDisplay OperatorDisplay { get; set; }

      [global::ProtoBuf.ProtoMember(530, Name = @"operator_text")]
      public Bellefen.ProtocolBuffers.EmcOperatorText OperatorText { get; set; }

      [global::ProtoBuf.ProtoMember(540, Name = @"operator_error")]
      public Bellefen.ProtocolBuffers.EmcOperatorError OperatorError { get; set; }

      [global::ProtoBuf.ProtoMember(550, Name = @"motion_set_dout")]
      public Bellefen.ProtocolBuffers.EmcMotionSetDout MotionSetDout { get; set; }

      [global::ProtoBuf.ProtoMember(560, Name = @"motion_set_aout")]
      public Bellefen.ProtocolBuffers.EmcMotionSetAout MotionSetAout { get; set; }

      [global::ProtoBuf.ProtoMember(570, Name = @"aux_input_wait")]
      public Bellefen.ProtocolBuffers.EmcAuxInputWait AuxInputWait { get; set; }

      [global::ProtoBuf.ProtoMember(580, Name = @"exec_plugin_call")]
      public Bellefen.ProtocolBuffers.EmcExecPluginCall ExecPluginCall { get; set; }

      [global::ProtoBuf.ProtoMember(590, Name = @"io_plugin_call")]
      public Bellefen.ProtocolBuffers.EmcIoPluginCall IoPluginCall { get; set; }

      /// <summary>
      /// Tags 600 to 605 are consecutive. Each group can be set separately, so a container may
      /// carry any subset of them.
      /// </summary>
      [global::ProtoBuf.ProtoMember(600, Name = @"emc_status_config")]
      public Bellefen.ProtocolBuffers.EmcStatusConfig EmcStatusConfig { get; set; }

      [global::ProtoBuf.ProtoMember(601, Name = @"emc_status_motion")]
      public Bellefen.ProtocolBuffers.EmcStatusMotion EmcStatusMotion { get; set; }

      [global::ProtoBuf.ProtoMember(602, Name = @"emc_status_io")]
      public Bellefen.ProtocolBuffers.EmcStatusIo EmcStatusIo { get; set; }

      [global::ProtoBuf.ProtoMember(603, Name = @"emc_status_task")]
      public Bellefen.ProtocolBuffers.EmcStatusTask EmcStatusTask { get; set; }

      [global::ProtoBuf.ProtoMember(604, Name = @"emc_status_interp")]
      public Bellefen.ProtocolBuffers.EmcStatusInterp EmcStatusInterp { get; set; }

      /// <summary>
      /// Maps to EmcStatusUI under the property name EmcStatusUi; the casing of the property name
      /// has no effect on the wire.
      /// </summary>
      [global::ProtoBuf.ProtoMember(605, Name = @"emc_status_ui")]
      public Bellefen.ProtocolBuffers.EmcStatusUI EmcStatusUi { get; set; }

      /// <summary>
      /// Last declared member, at tag 610. Any higher or unused tag read from the wire goes into
      /// the extension data held by __pbn__extensionData.
      /// </summary>
      [global::ProtoBuf.ProtoMember(610, Name = @"emc_command_params")]
      public Bellefen.ProtocolBuffers.EmcCommandParameters EmcCommandParams { get; set; }

  }
}
