using System;
using Pb = Bellefen.ProtocolBuffers;

namespace Bellefen.Core
{
    /// <summary>
    /// Motion state of one axis: enable, fault, homing and in-position.
    /// </summary>
    public class AxisMotionStatus : NotifierBase
    {
        private bool enabled_;
        private bool fault_;
        private bool homed_;
        private bool homing_;
        private bool inPosition_;

        /// <summary>
        /// Raised after an update that changed Homed or Homing.
        /// </summary>
        public event EventHandler HomingStatusChanged;

        /// <summary>
        /// Raised after an update that changed Enabled or Fault.
        /// </summary>
        public event EventHandler EnableStatusChanged;

        /// <summary>
        /// Raised after an update that changed InPosition.
        /// </summary>
        public event EventHandler TrackingStatusChanged;

        public int Index { get; set; }
        public bool Enabled { get => enabled_; private set => RaiseAndSetIfChanged(ref enabled_, value); }
        public bool Fault { get => fault_; private set => RaiseAndSetIfChanged(ref fault_, value); }
        public bool Homed { get => homed_; private set => RaiseAndSetIfChanged(ref homed_, value); }
        public bool Homing { get => homing_; private set => RaiseAndSetIfChanged(ref homing_, value); }
        public bool InPosition { get => inPosition_; private set => RaiseAndSetIfChanged(ref inPosition_, value); }

        /// <summary>
        /// Takes only the fields the message carries.
        /// </summary>
        internal void UpdateFromPb(Pb.EmcStatusMotionAxis pb)
        {
            var wasHomed = homed_;
            var wasHoming = homing_;
            var wasEnabled = enabled_;
            var wasFault = fault_;
            var wasInPosition = inPosition_;
            if (pb.ShouldSerializeEnabled()) Enabled = pb.Enabled;
            if (pb.ShouldSerializeFault()) Fault = pb.Fault;
            if (pb.ShouldSerializeHomed()) Homed = pb.Homed;
            if (pb.ShouldSerializeHoming()) Homing = pb.Homing;
            if (pb.ShouldSerializeInpos()) InPosition = pb.Inpos;
            if (wasHomed != homed_ || wasHoming != homing_) HomingStatusChanged?.Invoke(this, EventArgs.Empty);
            if (wasEnabled != enabled_ || wasFault != fault_) EnableStatusChanged?.Invoke(this, EventArgs.Empty);
            if (wasInPosition != inPosition_) TrackingStatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
