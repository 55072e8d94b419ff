/*
 * Mirrors the motion part of a machine status stream on the client. UpdateFromPb takes one
 * EmcStatusMotion message and copies each field that the message carries and that differs from the
 * stored value. For every field it changes, it marks one of nine change groups. Scalar values live
 * in properties, and position vectors are updated in place. Per-axis and I/O entries live in
 * DynamicData source lists, which callers see as read-only observable lists. The group events are
 * raised only after every field is applied and Ready is set, so handlers read a complete snapshot;
 * fields absent from a message keep their previous values.
 */
using System;
using Bellefen.ProtocolBuffers;
using Bellefen.Service;
using DynamicData;

namespace Bellefen.Core
{
    /// <summary>
    /// The properties have internal setters, so only code in this assembly, mainly UpdateFromPb,
    /// changes the state that callers observe.
    /// </summary>
    public class MotionStatusTopic : StatusTopicBase
    {
        /// <summary>
        /// Each of these events fires at most once per UpdateFromPb call, with null EventArgs. The
        /// flag assignments in UpdateFromPb decide which fields feed which event.
        /// </summary>
        public event EventHandler ProbeStatusChanged;
        public event EventHandler MotionProcessingStatusChanged;
        public event EventHandler MotionDynamicConfigStatusChanged;
        public event EventHandler SpindleStatusChanged;
        public event EventHandler JointPositionChanged;
        public event EventHandler OverrideStatusChanged;
        public event EventHandler MachinePositionChanged;
        public event EventHandler WorkOffsetChanged;
        public event EventHandler MachineOffsetChanged;

        /// <summary>
        /// Overrides the base Type, which is an empty string, to name this topic kind.
        /// </summary>
        public override string Type => "motion";
        public int ActiveQueue { get; internal set; }
        public bool AdaptiveFeedEnabled { get; internal set; }
        /// <summary>
        /// Callers get a read-only view over the private source list below; entries are added and
        /// changed only inside UpdateFromPb.
        /// </summary>
        public IObservableList<AnalogIo> AnalogInputs => analogInputs_.AsObservableList();
        readonly SourceList<AnalogIo> analogInputs_ = new SourceList<AnalogIo>();
        public IObservableList<AnalogIo> AnalogOutputs => analogOutputs_.AsObservableList();
        readonly SourceList<AnalogIo> analogOutputs_ = new SourceList<AnalogIo>();
        /// <summary>
        /// Created up front so that UpdateFromPb can update the existing instance in place.
        /// UpdateFromPb never replaces it, so a reference a caller holds keeps seeing later values.
        /// </summary>
        public Position ActualPosition { get; internal set; } = new Position();
        public IObservableList<AxisMotionStatus> Axes => axes_.AsObservableList();
        readonly SourceList<AxisMotionStatus> axes_ = new SourceList<AxisMotionStatus>();
        public bool BlockDelete { get; internal set; }
        public int CurrentLine { get; internal set; }
        public double CurrentVel { get; internal set; }
        public double DelayLeft { get; internal set; }
        public IObservableList<DigitalIo> DigitalInputs => digitalInputs_.AsObservableList();
        readonly SourceList<DigitalIo> digitalInputs_ = new SourceList<DigitalIo>();
        public IObservableList<DigitalIo> DigitalOutputs => digitalOutputs_.AsObservableList();
        readonly SourceList<DigitalIo> digitalOutputs_ = new SourceList<DigitalIo>();
        public Position Dtg { get; internal set; } = new Position();
        public double DistanceToGo { get; internal set; }
        public bool Enabled { get; internal set; }
        public bool FeedHoldEnabled { get; internal set; }
        public bool FeedOverrideEnabled { get; internal set; }
        public double Feedrate { get; internal set; }
        public Position G5xOffset { get; internal set; } = new Position();
        /// <summary>
        /// Filled by a plain numeric cast from the message rather than through StatusEnumMaps, so
        /// the number carries over unchanged.
        /// </summary>
        public OriginIndex G5xIndex { get; internal set; }
        public Position G92Offset { get; internal set; } = new Position();
        public int Id { get; internal set; }
        public bool InPos { get; internal set; }
        public Position JointActualPosition { get; internal set; } = new Position();
        public Position JointPosition { get; internal set; } = new Position();
        public IObservableList<LimitIo> Limits => limits_.AsObservableList();
        readonly SourceList<LimitIo> limits_ = new SourceList<LimitIo>();
        public int MotionLine { get; internal set; }
        public MotionType MotionType { get; internal set; }
        public TrajectoryMode MotionMode { get; internal set; }
        public bool Paused { get; internal set; }
        public Position Position { get; internal set; } = new Position();
        public bool ProbeTripped { get; internal set; }
        public int ProbeValue { get; internal set; }
        public bool Probing { get; internal set; }
        public Position ProbedPosition { get; internal set; } = new Position();
        public int Queue { get; internal set; }
        public bool QueueFull { get; internal set; }
        public double RotationXy { get; internal set; }
        public bool SpindleBrake { get; internal set; }
        public int SpindleDirection { get; internal set; }
        public bool SpindleEnabled { get; internal set; }
        public int SpindleIncreasing { get; internal set; }
        public bool SpindleOverrideEnabled { get; internal set; }
        public double SpindleSpeed { get; internal set; }
        public double SpindleRate { get; internal set; }
        /// <summary>
        /// Filled from the message enum through StatusEnumMaps and compared after mapping.
        /// </summary>
        public RcsStatus State { get; internal set; }
        public double MaxVelocity { get; internal set; }
        public double MaxAcceleration { get; internal set; }
        public double RapidRate { get; internal set; }

        /// <summary>
        /// Applies one status message. A scalar field is copied only when its ShouldSerialize check
        /// passes and its value differs from the stored one, so an equal value sets no flag. A
        /// position field is applied only when its sub-message is non-null. Updates to the axis and
        /// I/O lists set none of the group flags; observers see those changes through the
        /// observable lists.
        /// </summary>
        internal void UpdateFromPb(EmcStatusMotion pbm)
        {
            // Holds one flag per event group. A flag only ever goes from false to true, so several
            // changes within one group still produce a single event.
            bool probe = false, process = false, dyncfg = false, spindle = false, joints = false, rates = false, pos = false;
            // wcs covers the G5x index and offset, and raises WorkOffsetChanged. macho covers the
            // G92 offset and XY rotation, and raises MachineOffsetChanged.
            bool wcs = false, macho = false;

            // Probe group: the tripped state, probe value, probed position and probing flag all
            // feed ProbeStatusChanged.
            if (pbm.ShouldSerializeProbeTripped() && ProbeTripped != pbm.ProbeTripped)
            {
                ProbeTripped = pbm.ProbeTripped;
                probe = true;
            }
            if (pbm.ShouldSerializeProbeVal() && ProbeValue != pbm.ProbeVal)
            {
                ProbeValue = pbm.ProbeVal;
                probe = true;
            }
            // A null sub-message means the message carries no probed position. Otherwise the
            // return value of the Position's UpdateFromPb serves as the changed flag.
            if (pbm.ProbedPosition != null &&
                ProbedPosition.UpdateFromPb(pbm.ProbedPosition))
                probe = true;
            if (pbm.ShouldSerializeProbing() && Probing != pbm.Probing)
            {
                Probing = pbm.Probing;
                probe = true;
            }

            // Processing group: the queue values, current and motion line, id, state, motion type
            // and mode, paused and enabled all feed MotionProcessingStatusChanged.
            if (pbm.ShouldSerializeActiveQueue() && ActiveQueue != pbm.ActiveQueue)
            {
                ActiveQueue = pbm.ActiveQueue;
                process = true;
            }
            if (pbm.ShouldSerializeQueue() && Queue != pbm.Queue)
            {
                Queue = pbm.Queue;
                process = true;
            }
            if (pbm.ShouldSerializeCurrentLine() && CurrentLine != pbm.CurrentLine)
            {
                CurrentLine = pbm.CurrentLine;
                process = true;
            }
            if (pbm.ShouldSerializeMotionLine() && MotionLine != pbm.MotionLine)
            {
                MotionLine = pbm.MotionLine;
                process = true;
            }
            if (pbm.ShouldSerializeId() && Id != pbm.Id)
            {
                Id = pbm.Id;
                process = true;
            }
            // The message enum is mapped to the client enum first, and only the mapped value is
            // compared with the stored one.
            if (pbm.ShouldSerializeState())
            {
                var s = StatusEnumMaps.MapFromPbEnum(pbm.State);
                if (State != s)
                {
                    State = s;
                    process = true;
                }
            }
            if (pbm.ShouldSerializeMotionType())
            {
                var mt = StatusEnumMaps.MapFromPbEnum(pbm.MotionType);
                if (MotionType != mt)
                {
                    MotionType = mt;
                    process = true;
                }
            }
            if (pbm.ShouldSerializeMotionMode())
            {
                var mm = StatusEnumMaps.MapFromPbEnum(pbm.MotionMode);
                if (MotionMode != mm)
                {
                    MotionMode = mm;
                    process = true;
                }
            }
            if (pbm.ShouldSerializePaused() && Paused != pbm.Paused)
            {
                Paused = pbm.Paused;
                process = true;
            }
            if (pbm.ShouldSerializeEnabled() && Enabled != pbm.Enabled)
            {
                Enabled = pbm.Enabled;
                process = true;
            }

            // Dynamic-config group: the feed override, adaptive feed, block delete, feed hold and
            // spindle override switches feed MotionDynamicConfigStatusChanged.
            if (pbm.ShouldSerializeFeedOverrideEnabled() && FeedOverrideEnabled != pbm.FeedOverrideEnabled)
            {
                FeedOverrideEnabled = pbm.FeedOverrideEnabled;
                dyncfg = true;
            }
            if (pbm.ShouldSerializeAdaptiveFeedEnabled() && AdaptiveFeedEnabled != pbm.AdaptiveFeedEnabled)
            {
                AdaptiveFeedEnabled = pbm.AdaptiveFeedEnabled;
                dyncfg = true;
            }
            if (pbm.ShouldSerializeBlockDelete() && BlockDelete != pbm.BlockDelete)
            {
                BlockDelete = pbm.BlockDelete;
                dyncfg = true;
            }
            if (pbm.ShouldSerializeFeedHoldEnabled() && FeedHoldEnabled != pbm.FeedHoldEnabled)
            {
                FeedHoldEnabled = pbm.FeedHoldEnabled;
                dyncfg = true;
            }
            if (pbm.ShouldSerializeSpindleOverrideEnabled() && SpindleOverrideEnabled != pbm.SpindleOverrideEnabled)
            {
                SpindleOverrideEnabled = pbm.SpindleOverrideEnabled;
                dyncfg = true;
            }

            // Spindle group: brake, direction, enabled, increasing and speed feed
            // SpindleStatusChanged.
            if (pbm.ShouldSerializeSpindleBrake() && SpindleBrake != pbm.SpindleBrake)
            {
                SpindleBrake = pbm.SpindleBrake;
                spindle = true;
            }
            if (pbm.ShouldSerializeSpindleDirection() && SpindleDirection != pbm.SpindleDirection)
            {
                SpindleDirection = pbm.SpindleDirection;
                spindle = true;
            }
            if (pbm.ShouldSerializeSpindleEnabled() && SpindleEnabled != pbm.SpindleEnabled)
            {
                SpindleEnabled = pbm.SpindleEnabled;
                spindle = true;
            }
            if (pbm.ShouldSerializeSpindleIncreasing() && SpindleIncreasing != pbm.SpindleIncreasing)
            {
                SpindleIncreasing = pbm.SpindleIncreasing;
                spindle = true;
            }
            if (pbm.ShouldSerializeSpindleSpeed() && SpindleSpeed != pbm.SpindleSpeed)
            {
                SpindleSpeed = pbm.SpindleSpeed;
                spindle = true;
            }

            // Rate group: max velocity and the rapid, spindle and feed rates raise
            // OverrideStatusChanged; there is no separate rates event.
            if (pbm.ShouldSerializeMaxVelocity() && MaxVelocity != pbm.MaxVelocity)
            {
                MaxVelocity = pbm.MaxVelocity;
                rates = true;
            }
            if (pbm.ShouldSerializeRapidrate() && RapidRate != pbm.Rapidrate)
            {
                RapidRate = pbm.Rapidrate;
                rates = true;
            }
            if (pbm.ShouldSerializeSpindlerate() && SpindleRate != pbm.Spindlerate)
            {
                SpindleRate = pbm.Spindlerate;
                rates = true;
            }
            if (pbm.ShouldSerializeFeedrate() && Feedrate != pbm.Feedrate)
            {
                Feedrate = pbm.Feedrate;
                rates = true;
            }
            // Joint group: both joint position vectors feed JointPositionChanged, each through the
            // changed flag returned by its in-place update.
            if (pbm.JointActualPosition != null &&
                JointActualPosition.UpdateFromPb(pbm.JointActualPosition))
                joints = true;
            if (pbm.JointPosition != null &&
                JointPosition.UpdateFromPb(pbm.JointPosition))
                joints = true;

            // Position group: actual and commanded position, current velocity, distance to go,
            // delay left and in-position feed MachinePositionChanged.
            if (pbm.ActualPosition != null &&
                ActualPosition.UpdateFromPb(pbm.ActualPosition))
                pos = true;
            if (pbm.Position != null &&
                Position.UpdateFromPb(pbm.Position))
                pos = true;
            if (pbm.ShouldSerializeCurrentVel() && CurrentVel != pbm.CurrentVel)
            {
                CurrentVel = pbm.CurrentVel;
                pos = true;
            }
            if (pbm.Dtg != null && Dtg.UpdateFromPb(pbm.Dtg))
                pos = true;
            if (pbm.ShouldSerializeDelayLeft() && DelayLeft != pbm.DelayLeft)
            {
                DelayLeft = pbm.DelayLeft;
                pos = true;
            }
            if (pbm.ShouldSerializeInpos() && InPos != pbm.Inpos)
            {
                InPos = pbm.Inpos;
                pos = true;
            }

            // The G5x index is cast, compared and stored before the offset vector, and both feed
            // the same wcs flag.
            if (pbm.ShouldSerializeG5xIndex())
            {
                var g = (OriginIndex)pbm.G5xIndex;
                if (G5xIndex != g)
                {
                    G5xIndex = g;
                    wcs = true;
                }
            }
            if (pbm.G5xOffset != null &&
                G5xOffset.UpdateFromPb(pbm.G5xOffset))
                wcs = true;

            // The G92 offset and the XY rotation both set macho.
            if (pbm.G92Offset != null &&
                G92Offset.UpdateFromPb(pbm.G92Offset))
                macho = true;
            if (pbm.ShouldSerializeRotationXy() && RotationXy != pbm.RotationXy)
            {
                RotationXy = pbm.RotationXy;
                macho = true;
            }

            // Axes arrive sparse by index: each entry's Index selects its slot, and the cache is
            // first padded with new entries up to that index. Example: with 2 cached axes and an
            // incoming Index of 4, slots 2, 3 and 4 are added, then slot 4 is updated. The cache
            // never shrinks here, and the single Edit call batches all changes into one change set
            // for subscribers.
            if (pbm.Axes.Count > 0)
                axes_.Edit(innercache =>
                {
                    for (var j = 0; j < pbm.Axes.Count; j++)
                    {
                        var i = pbm.Axes[j].Index;
                        // This loop adds entries only when the index is at or past the current
                        // count; for an existing slot it adds nothing.
                        for (var k = innercache.Count; k <= i; k++)
                            innercache.Add(new AxisMotionStatus { Index = j });
                        innercache[i].UpdateFromPb(pbm.Axes[j]);
                    }
                });

            // Analog inputs use the same padding scheme as the axes, but only the Value is copied
            // into the slot.
            if (pbm.Ains.Count > 0)
                analogInputs_.Edit(innercache =>
                {
                    for (int j = 0; j < pbm.Ains.Count; j++)
                    {
                        int i = pbm.Ains[j].Index;
                        for (int k = innercache.Count; k <= i; k++)
                            innercache.Add(new AnalogIo(j));
                        innercache[i].Value = pbm.Ains[j].Value;;
                    }
                });

            // Analog outputs use the same sparse, grow-only update, with the Value copied into the
            // slot at each Index.
            if (pbm.Aouts.Count > 0)
                analogOutputs_.Edit(innercache =>
                {
                    for (int j = 0; j < pbm.Aouts.Count; j++)
                    {
                        int i = pbm.Aouts[j].Index;
                        for (int k = innercache.Count; k <= i; k++)
                            innercache.Add(new AnalogIo(j));
                        innercache[i].Value = pbm.Aouts[j].Value;;
                    }
                });

            // Digital inputs follow the same pattern, using DigitalIo entries for the padding.
            if (pbm.Dins.Count > 0)
                digitalInputs_.Edit(innercache =>
                {
                    for (int j = 0; j < pbm.Dins.Count; j++)
                    {
                        int i = pbm.Dins[j].Index;
                        for (int k = innercache.Count; k <= i; k++)
                            innercache.Add(new DigitalIo(j));
                        innercache[i].Value = pbm.Dins[j].Value;;
                    }
                });

            // Digital outputs follow the same pattern; an empty repeated field skips the Edit call
            // entirely.
            if (pbm.Douts.Count > 0)
                digitalOutputs_.Edit(innercache =>
                {
                    for (int j = 0; j < pbm.Douts.Count; j++)
                    {
                        int i = pbm.Douts[j].Index;
                        for (int k = innercache.Count; k <= i; k++)
                            innercache.Add(new DigitalIo(j));
                        innercache[i].Value = pbm.Douts[j].Value;;
                    }
                });

            // Limits use LimitIo entries but the same index-driven padding and value copy.
            if (pbm.Limits.Count > 0)
                limits_.Edit(innercache =>
                {
                    for (int j = 0; j < pbm.Limits.Count; j++)
                    {
                        int i = pbm.Limits[j].Index;
                        for (int k = innercache.Count; k <= i; k++)
                            innercache.Add(new LimitIo(j));
                        innercache[i].Value = pbm.Limits[j].Value;;
                    }
                });

            // Set before any event is raised so that handlers already see the topic as ready; it
            // is assigned on every call, even when nothing changed.
            Ready = true;
            // Events fire in a fixed order, from probe through machine offset. A handler that
            // reads several groups can run before the handlers of later groups.
            if (probe)
                ProbeStatusChanged?.Invoke(this, null);
            if (process)
                MotionProcessingStatusChanged?.Invoke(this, null);
            if (dyncfg)
                MotionDynamicConfigStatusChanged?.Invoke(this, null);
            if (spindle)
                SpindleStatusChanged?.Invoke(this, null);
            if (rates)
                OverrideStatusChanged?.Invoke(this, null);
            if (joints)
                JointPositionChanged?.Invoke(this, null);
            if (pos)
                MachinePositionChanged?.Invoke(this, null);
            if (wcs)
                WorkOffsetChanged?.Invoke(this, null);
            if (macho)
                MachineOffsetChanged?.Invoke(this, null);
        }
    }
}
