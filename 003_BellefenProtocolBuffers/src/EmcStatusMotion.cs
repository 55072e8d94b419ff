/*
 * Carries one snapshot of motion-side controller status as a protobuf-net contract: scalar flags,
 * counters and rates, several Position messages, enum-coded modes and states, and repeated lists
 * of analog, digital, axis and limit entries. Scalars and enums sit on nullable backing fields, so
 * presence is tracked apart from value. The getters fall back to zero, false or a named enum
 * member when a field is absent. protobuf-net calls the ShouldSerialize methods to skip absent
 * fields, and the Reset methods clear them. Nested messages are omitted while null and lists are
 * written entry by entry. No member reads another, so fields can be set in any order.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.ComponentModel;

namespace Bellefen.ProtocolBuffers
{
    [ProtoContract()]
    public class EmcStatusMotion : IExtensible
    {
        /// <summary>
        /// Stores fields received with numbers this class does not declare, such as 22, so a decode
        /// followed by an encode writes them back. It is created only when protobuf-net asks with
        /// createIfMissing set to true.
        /// </summary>
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref this.__pbn__extensionData, createIfMissing);

        /// <summary>
        /// As with every scalar here, presence lives in the nullable field. Reading ActiveQueue on
        /// a decoded message that lacked field 1 gives 0, and only ShouldSerializeActiveQueue can
        /// tell that apart from a received 0.
        /// </summary>
        private int? __pbn__ActiveQueue;
        [global::ProtoBuf.ProtoMember(1, Name = "active_queue")]
        public int ActiveQueue
        {
            get => __pbn__ActiveQueue ?? default(int);
            set => __pbn__ActiveQueue = value;
        }
        public bool ShouldSerializeActiveQueue() => __pbn__ActiveQueue != null;
        public void ResetActiveQueue() => __pbn__ActiveQueue = null;

        /// <summary>
        /// This nested message has no presence method. It is written only when non-null, so readers
        /// must null-check it; the same holds for every Position member below.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, Name = "actual_position")]
        public Position ActualPosition { get; set; }

        /// <summary>
        /// A present false is still written as its tag plus a one-byte varint 0, because presence,
        /// not value, decides whether the field goes out.
        /// </summary>
        private bool? __pbn__AdaptiveFeedEnabled;
        [global::ProtoBuf.ProtoMember(3, Name = "adaptive_feed_enabled")]
        public bool AdaptiveFeedEnabled
        {
            get => __pbn__AdaptiveFeedEnabled ?? default(bool);
            set => __pbn__AdaptiveFeedEnabled = value;
        }
        public bool ShouldSerializeAdaptiveFeedEnabled() => __pbn__AdaptiveFeedEnabled != null;
        public void ResetAdaptiveFeedEnabled() => __pbn__AdaptiveFeedEnabled = null;

        /// <summary>
        /// Ains and Aouts share an element type, and only their field numbers 4 and 5 tell them
        /// apart on the wire. Both lists exist from construction, and decoding appends to whatever
        /// they already hold.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, Name = "ain")]
        public global::System.Collections.Generic.List<EmcStatusAnalogIO> Ains { get; } = new global::System.Collections.Generic.List<EmcStatusAnalogIO>();

        [global::ProtoBuf.ProtoMember(5, Name = "aout")]
        public global::System.Collections.Generic.List<EmcStatusAnalogIO> Aouts { get; } = new global::System.Collections.Generic.List<EmcStatusAnalogIO>();

        /// <summary>
        /// Each axis arrives as a separate field-6 entry. On a fresh object the list keeps arrival
        /// order, so index i is the i-th entry received.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, Name = "axis")]
        public global::System.Collections.Generic.List<EmcStatusMotionAxis> Axes { get; } = new global::System.Collections.Generic.List<EmcStatusMotionAxis>();

        private bool? __pbn__BlockDelete;
        [global::ProtoBuf.ProtoMember(7, Name = "block_delete")]
        public bool BlockDelete
        {
            get => __pbn__BlockDelete ?? default(bool);
            set => __pbn__BlockDelete = value;
        }
        public bool ShouldSerializeBlockDelete() => __pbn__BlockDelete != null;
        public void ResetBlockDelete() => __pbn__BlockDelete = null;

        private int? __pbn__CurrentLine;
        [global::ProtoBuf.ProtoMember(8, Name = "current_line")]
        public int CurrentLine
        {
            get => __pbn__CurrentLine ?? default(int);
            set => __pbn__CurrentLine = value;
        }
        public bool ShouldSerializeCurrentLine() => __pbn__CurrentLine != null;
        public void ResetCurrentLine() => __pbn__CurrentLine = null;

        /// <summary>
        /// Doubles are encoded as fixed 64-bit values. A present CurrentVel costs eight bytes plus
        /// its tag even when it holds 0.0, while an absent one costs nothing.
        /// </summary>
        private double? __pbn__CurrentVel;
        [global::ProtoBuf.ProtoMember(9, Name = "current_vel")]
        public double CurrentVel
        {
            get => __pbn__CurrentVel ?? default(double);
            set => __pbn__CurrentVel = value;
        }
        public bool ShouldSerializeCurrentVel() => __pbn__CurrentVel != null;
        public void ResetCurrentVel() => __pbn__CurrentVel = null;

        private double? __pbn__DelayLeft;
        [global::ProtoBuf.ProtoMember(10, Name = "delay_left")]
        public double DelayLeft
        {
            get => __pbn__DelayLeft ?? default(double);
            set => __pbn__DelayLeft = value;
        }
        public bool ShouldSerializeDelayLeft() => __pbn__DelayLeft != null;
        public void ResetDelayLeft() => __pbn__DelayLeft = null;

        [global::ProtoBuf.ProtoMember(11, Name = "din")]
        public global::System.Collections.Generic.List<EmcStatusDigitalIO> Dins { get; } = new global::System.Collections.Generic.List<EmcStatusDigitalIO>();

        /// <summary>
        /// This single double is independent of the Position-typed Dtg at field 14, and nothing
        /// here keeps the two consistent.
        /// </summary>
        private double? __pbn__DistanceToGo;
        [global::ProtoBuf.ProtoMember(12, Name = "distance_to_go")]
        public double DistanceToGo
        {
            get => __pbn__DistanceToGo ?? default(double);
            set => __pbn__DistanceToGo = value;
        }
        public bool ShouldSerializeDistanceToGo() => __pbn__DistanceToGo != null;
        public void ResetDistanceToGo() => __pbn__DistanceToGo = null;

        [global::ProtoBuf.ProtoMember(13, Name = "dout")]
        public global::System.Collections.Generic.List<EmcStatusDigitalIO> Douts { get; } = new global::System.Collections.Generic.List<EmcStatusDigitalIO>();

        [global::ProtoBuf.ProtoMember(14, Name = "dtg")]
        public Position Dtg { get; set; }

        private bool? __pbn__Enabled;
        [global::ProtoBuf.ProtoMember(15, Name = "enabled")]
        public bool Enabled
        {
            get => __pbn__Enabled ?? default(bool);
            set => __pbn__Enabled = value;
        }
        public bool ShouldSerializeEnabled() => __pbn__Enabled != null;
        public void ResetEnabled() => __pbn__Enabled = null;

        private bool? __pbn__FeedHoldEnabled;
        [global::ProtoBuf.ProtoMember(16, Name = "feed_hold_enabled")]
        public bool FeedHoldEnabled
        {
            get => __pbn__FeedHoldEnabled ?? default(bool);
            set => __pbn__FeedHoldEnabled = value;
        }
        public bool ShouldSerializeFeedHoldEnabled() => __pbn__FeedHoldEnabled != null;
        public void ResetFeedHoldEnabled() => __pbn__FeedHoldEnabled = null;

        private bool? __pbn__FeedOverrideEnabled;
        [global::ProtoBuf.ProtoMember(17, Name = "feed_override_enabled")]
        public bool FeedOverrideEnabled
        {
            get => __pbn__FeedOverrideEnabled ?? default(bool);
            set => __pbn__FeedOverrideEnabled = value;
        }
        public bool ShouldSerializeFeedOverrideEnabled() => __pbn__FeedOverrideEnabled != null;
        public void ResetFeedOverrideEnabled() => __pbn__FeedOverrideEnabled = null;

        private double? __pbn__Feedrate;
        [global::ProtoBuf.ProtoMember(18, Name = "feedrate")]
        public double Feedrate
        {
            get => __pbn__Feedrate ?? default(double);
            set => __pbn__Feedrate = value;
        }
        public bool ShouldSerializeFeedrate() => __pbn__Feedrate != null;
        public void ResetFeedrate() => __pbn__Feedrate = null;

        /// <summary>
        /// An absent g5x_index reads as OriginUnknown, matching the DefaultValue attribute. Setting
        /// OriginUnknown explicitly still marks the field present, so ShouldSerializeG5xIndex
        /// returns true.
        /// </summary>
        private OriginIndex? __pbn__G5xIndex;
        [global::ProtoBuf.ProtoMember(19, Name = "g5x_index")]
        [global::System.ComponentModel.DefaultValue(OriginIndex.OriginUnknown)]
        public OriginIndex G5xIndex
        {
            get => __pbn__G5xIndex ?? OriginIndex.OriginUnknown;
            set => __pbn__G5xIndex = value;
        }
        public bool ShouldSerializeG5xIndex() => __pbn__G5xIndex != null;
        public void ResetG5xIndex() => __pbn__G5xIndex = null;

        /// <summary>
        /// G5xOffset and G92Offset are separate messages. This class neither combines them with
        /// Position nor checks them against G5xIndex.
        /// </summary>
        [global::ProtoBuf.ProtoMember(20, Name = "g5x_offset")]
        public Position G5xOffset { get; set; }

        [global::ProtoBuf.ProtoMember(21, Name = "g92_offset")]
        public Position G92Offset { get; set; }

        /// <summary>
        /// Numbers jump from 21 to 23 here. The number must stay stable: renumbering Id would stop
        /// data written with field 23 from landing in this property.
        /// </summary>
        private int? __pbn__Id;
        [global::ProtoBuf.ProtoMember(23, Name = "id")]
        public int Id
        {
            get => __pbn__Id ?? default(int);
            set => __pbn__Id = value;
        }
        public bool ShouldSerializeId() => __pbn__Id != null;
        public void ResetId() => __pbn__Id = null;

        private bool? __pbn__Inpos;
        [global::ProtoBuf.ProtoMember(24, Name = "inpos")]
        public bool Inpos
        {
            get => __pbn__Inpos ?? default(bool);
            set => __pbn__Inpos = value;
        }
        public bool ShouldSerializeInpos() => __pbn__Inpos != null;
        public void ResetInpos() => __pbn__Inpos = null;

        /// <summary>
        /// Declared ahead of fields 25 and 26 but numbered 27. protobuf-net keys members by number,
        /// so moving this declaration changes nothing on the wire.
        /// </summary>
        [global::ProtoBuf.ProtoMember(27, Name = "limit")]
        public global::System.Collections.Generic.List<EmcStatusLimit> Limits { get; } = new global::System.Collections.Generic.List<EmcStatusLimit>();

        [global::ProtoBuf.ProtoMember(25, Name = "joint_actual_position")]
        public Position JointActualPosition { get; set; }

        [global::ProtoBuf.ProtoMember(26, Name = "joint_position")]
        public Position JointPosition { get; set; }

        private int? __pbn__MotionLine;
        [global::ProtoBuf.ProtoMember(28, Name = "motion_line")]
        public int MotionLine
        {
            get => __pbn__MotionLine ?? default(int);
            set => __pbn__MotionLine = value;
        }
        public bool ShouldSerializeMotionLine() => __pbn__MotionLine != null;
        public void ResetMotionLine() => __pbn__MotionLine = null;

        /// <summary>
        /// The getter's unqualified MotionType.EmcMotionTypeNone compiles because C# lets a
        /// property that shares its type's name stand for the type in member access. The attribute
        /// uses the fully qualified name, which reads the same either way.
        /// </summary>
        private MotionType? __pbn__MotionType;
        [global::ProtoBuf.ProtoMember(29, Name = "motion_type")]
        [global::System.ComponentModel.DefaultValue(Bellefen.ProtocolBuffers.MotionType.EmcMotionTypeNone)]
        public MotionType MotionType
        {
            get => __pbn__MotionType ?? MotionType.EmcMotionTypeNone;
            set => __pbn__MotionType = value;
        }
        public bool ShouldSerializeMotionType() => __pbn__MotionType != null;
        public void ResetMotionType() => __pbn__MotionType = null;

        /// <summary>
        /// An absent motion_mode reads as EmcTrajModeFree, the same member named in DefaultValue.
        /// Changing one without the other makes the attribute and the getter disagree about the
        /// default.
        /// </summary>
        private EmcTrajectoryModeType? __pbn__MotionMode;
        [global::ProtoBuf.ProtoMember(30, Name = "motion_mode")]
        [global::System.ComponentModel.DefaultValue(EmcTrajectoryModeType.EmcTrajModeFree)]
        public EmcTrajectoryModeType MotionMode
        {
            get => __pbn__MotionMode ?? EmcTrajectoryModeType.EmcTrajModeFree;
            set => __pbn__MotionMode = value;
        }
        public bool ShouldSerializeMotionMode() => __pbn__MotionMode != null;
        public void ResetMotionMode() => __pbn__MotionMode = null;

        private bool? __pbn__Paused;
        [global::ProtoBuf.ProtoMember(31, Name = "paused")]
        public bool Paused
        {
            get => __pbn__Paused ?? default(bool);
            set => __pbn__Paused = value;
        }
        public bool ShouldSerializePaused() => __pbn__Paused != null;
        public void ResetPaused() => __pbn__Paused = null;

        /// <summary>
        /// The property and its type share the name Position, which C# allows. In member access
        /// inside this class, a bare Position binds to the type or the property depending on
        /// whether the accessed member is static.
        /// </summary>
        [global::ProtoBuf.ProtoMember(32, Name = "position")]
        public Position Position { get; set; }

        private bool? __pbn__ProbeTripped;
        [global::ProtoBuf.ProtoMember(33, Name = "probe_tripped")]
        public bool ProbeTripped
        {
            get => __pbn__ProbeTripped ?? default(bool);
            set => __pbn__ProbeTripped = value;
        }
        public bool ShouldSerializeProbeTripped() => __pbn__ProbeTripped != null;
        public void ResetProbeTripped() => __pbn__ProbeTripped = null;

        private int? __pbn__ProbeVal;
        [global::ProtoBuf.ProtoMember(34, Name = "probe_val")]
        public int ProbeVal
        {
            get => __pbn__ProbeVal ?? default(int);
            set => __pbn__ProbeVal = value;
        }
        public bool ShouldSerializeProbeVal() => __pbn__ProbeVal != null;
        public void ResetProbeVal() => __pbn__ProbeVal = null;

        [global::ProtoBuf.ProtoMember(35, Name = "probed_position")]
        public Position ProbedPosition { get; set; }

        private bool? __pbn__Probing;
        [global::ProtoBuf.ProtoMember(36, Name = "probing")]
        public bool Probing
        {
            get => __pbn__Probing ?? default(bool);
            set => __pbn__Probing = value;
        }
        public bool ShouldSerializeProbing() => __pbn__Probing != null;
        public void ResetProbing() => __pbn__Probing = null;

        /// <summary>
        /// Queue (37) and QueueFull (38) are separate fields. The class does not derive one from
        /// the other, so a sender sets each independently.
        /// </summary>
        private int? __pbn__Queue;
        [global::ProtoBuf.ProtoMember(37, Name = "queue")]
        public int Queue
        {
            get => __pbn__Queue ?? default(int);
            set => __pbn__Queue = value;
        }
        public bool ShouldSerializeQueue() => __pbn__Queue != null;
        public void ResetQueue() => __pbn__Queue = null;

        private bool? __pbn__QueueFull;
        [global::ProtoBuf.ProtoMember(38, Name = "queue_full")]
        public bool QueueFull
        {
            get => __pbn__QueueFull ?? default(bool);
            set => __pbn__QueueFull = value;
        }
        public bool ShouldSerializeQueueFull() => __pbn__QueueFull != null;
        public void ResetQueueFull() => __pbn__QueueFull = null;

        private double? __pbn__RotationXy;
        [global::ProtoBuf.ProtoMember(39, Name = "rotation_xy")]
        public double RotationXy
        {
            get => __pbn__RotationXy ?? default(double);
            set => __pbn__RotationXy = value;
        }
        public bool ShouldSerializeRotationXy() => __pbn__RotationXy != null;
        public void ResetRotationXy() => __pbn__RotationXy = null;

        private bool? __pbn__SpindleBrake;
        [global::ProtoBuf.ProtoMember(40, Name = "spindle_brake")]
        public bool SpindleBrake
        {
            get => __pbn__SpindleBrake ?? default(bool);
            set => __pbn__SpindleBrake = value;
        }
        public bool ShouldSerializeSpindleBrake() => __pbn__SpindleBrake != null;
        public void ResetSpindleBrake() => __pbn__SpindleBrake = null;

        /// <summary>
        /// Stored as a plain int32 varint: a negative value such as -1 is sign-extended and takes
        /// ten bytes for the value, while 1 takes one.
        /// </summary>
        private int? __pbn__SpindleDirection;
        [global::ProtoBuf.ProtoMember(41, Name = "spindle_direction")]
        public int SpindleDirection
        {
            get => __pbn__SpindleDirection ?? default(int);
            set => __pbn__SpindleDirection = value;
        }
        public bool ShouldSerializeSpindleDirection() => __pbn__SpindleDirection != null;
        public void ResetSpindleDirection() => __pbn__SpindleDirection = null;

        private bool? __pbn__SpindleEnabled;
        [global::ProtoBuf.ProtoMember(42, Name = "spindle_enabled")]
        public bool SpindleEnabled
        {
            get => __pbn__SpindleEnabled ?? default(bool);
            set => __pbn__SpindleEnabled = value;
        }
        public bool ShouldSerializeSpindleEnabled() => __pbn__SpindleEnabled != null;
        public void ResetSpindleEnabled() => __pbn__SpindleEnabled = null;

        private int? __pbn__SpindleIncreasing;
        [global::ProtoBuf.ProtoMember(43, Name = "spindle_increasing")]
        public int SpindleIncreasing
        {
            get => __pbn__SpindleIncreasing ?? default(int);
            set => __pbn__SpindleIncreasing = value;
        }
        public bool ShouldSerializeSpindleIncreasing() => __pbn__SpindleIncreasing != null;
        public void ResetSpindleIncreasing() => __pbn__SpindleIncreasing = null;

        private bool? __pbn__SpindleOverrideEnabled;
        [global::ProtoBuf.ProtoMember(44, Name = "spindle_override_enabled")]
        public bool SpindleOverrideEnabled
        {
            get => __pbn__SpindleOverrideEnabled ?? default(bool);
            set => __pbn__SpindleOverrideEnabled = value;
        }
        public bool ShouldSerializeSpindleOverrideEnabled() => __pbn__SpindleOverrideEnabled != null;
        public void ResetSpindleOverrideEnabled() => __pbn__SpindleOverrideEnabled = null;

        /// <summary>
        /// SpindleSpeed (45) and Spindlerate (46) are distinct doubles. Swapping their field
        /// numbers would silently exchange their values on decode.
        /// </summary>
        private double? __pbn__SpindleSpeed;
        [global::ProtoBuf.ProtoMember(45, Name = "spindle_speed")]
        public double SpindleSpeed
        {
            get => __pbn__SpindleSpeed ?? default(double);
            set => __pbn__SpindleSpeed = value;
        }
        public bool ShouldSerializeSpindleSpeed() => __pbn__SpindleSpeed != null;
        public void ResetSpindleSpeed() => __pbn__SpindleSpeed = null;

        private double? __pbn__Spindlerate;
        [global::ProtoBuf.ProtoMember(46, Name = "spindlerate")]
        public double Spindlerate
        {
            get => __pbn__Spindlerate ?? default(double);
            set => __pbn__Spindlerate = value;
        }
        public bool ShouldSerializeSpindlerate() => __pbn__Spindlerate != null;
        public void ResetSpindlerate() => __pbn__Spindlerate = null;

        /// <summary>
        /// An absent state field reads as UninitializedStatus. Only ShouldSerializeState tells a
        /// received UninitializedStatus apart from a missing field.
        /// </summary>
        private RcsStatus? __pbn__State;
        [global::ProtoBuf.ProtoMember(47, Name = "state")]
        [global::System.ComponentModel.DefaultValue(RcsStatus.UninitializedStatus)]
        public RcsStatus State
        {
            get => __pbn__State ?? RcsStatus.UninitializedStatus;
            set => __pbn__State = value;
        }
        public bool ShouldSerializeState() => __pbn__State != null;
        public void ResetState() => __pbn__State = null;

        /// <summary>
        /// Like the rates around it, an unset MaxVelocity reads 0.0, so a reading of 0.0 may mean
        /// absent rather than a received zero.
        /// </summary>
        private double? __pbn__MaxVelocity;
        [global::ProtoBuf.ProtoMember(48, Name = "max_velocity")]
        public double MaxVelocity
        {
            get => __pbn__MaxVelocity ?? default(double);
            set => __pbn__MaxVelocity = value;
        }
        public bool ShouldSerializeMaxVelocity() => __pbn__MaxVelocity != null;
        public void ResetMaxVelocity() => __pbn__MaxVelocity = null;

        private double? __pbn__MaxAcceleration;
        [global::ProtoBuf.ProtoMember(49, Name = "max_acceleration")]
        public double MaxAcceleration
        {
            get => __pbn__MaxAcceleration ?? default(double);
            set => __pbn__MaxAcceleration = value;
        }
        public bool ShouldSerializeMaxAcceleration() => __pbn__MaxAcceleration != null;
        public void ResetMaxAcceleration() => __pbn__MaxAcceleration = null;

        /// <summary>
        /// Field 50 is the highest number declared. A message carrying a higher number still
        /// decodes, and that field is kept in the extension store.
        /// </summary>
        private double? __pbn__Rapidrate;
        [global::ProtoBuf.ProtoMember(50, Name = "rapidrate")]
        public double Rapidrate
        {
            get => __pbn__Rapidrate ?? default(double);
            set => __pbn__Rapidrate = value;
        }
        public bool ShouldSerializeRapidrate() => __pbn__Rapidrate != null;
        public void ResetRapidrate() => __pbn__Rapidrate = null;

    }
}
