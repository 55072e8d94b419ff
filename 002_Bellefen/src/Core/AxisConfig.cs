/*
 * Holds one axis's configuration as last reported by the controller. The setters are private, so
 * only UpdateFromPb, inside the assembly, changes them. Each update copies just the fields that
 * the message marks as present through its ShouldSerialize checks, so a partial message leaves the
 * other values as they were. Until a message carries a field, it keeps its type's default: zero,
 * null for Increments, or the enum's default value.
 */
using Bellefen.Service;
using Pb = Bellefen.ProtocolBuffers;

namespace Bellefen.Core
{
    /// <summary>
    /// Configuration of one axis as the controller reports it.
    /// </summary>
    public class AxisConfig
    {
        public AxisType AxisType { get; private set; }
        public double Backlash { get; private set; }
        public double MaxFerror { get; private set; }
        public double MinFerror { get; private set; }
        public double MaxPositionLimit { get; private set; }
        public double MinPositionLimit { get; private set; }
        public int HomeSequence { get; private set; }
        public double MaxAcceleration { get; private set; }
        public double MaxVelocity { get; private set; }
        public string Increments { get; private set; }

        /// <summary>
        /// Takes only the fields the message carries.
        /// </summary>
        internal void UpdateFromPb(Pb.EmcStatusConfigAxis pb)
        {
            // The message's enum is turned into the local AxisType by MapFromPbEnum, which the
            // Bellefen.Service using brings into scope.
            if (pb.ShouldSerializeAxisType()) AxisType = pb.AxisType.MapFromPbEnum();
            if (pb.ShouldSerializeBacklash()) Backlash = pb.Backlash;
            if (pb.ShouldSerializeMaxFerror()) MaxFerror = pb.MaxFerror;
            if (pb.ShouldSerializeMinFerror()) MinFerror = pb.MinFerror;
            if (pb.ShouldSerializeMaxPositionLimit()) MaxPositionLimit = pb.MaxPositionLimit;
            if (pb.ShouldSerializeMinPositionLimit()) MinPositionLimit = pb.MinPositionLimit;
            if (pb.ShouldSerializeHomeSequence()) HomeSequence = pb.HomeSequence;
            if (pb.ShouldSerializeMaxAcceleration()) MaxAcceleration = pb.MaxAcceleration;
            if (pb.ShouldSerializeMaxVelocity()) MaxVelocity = pb.MaxVelocity;
            // Increments stays null until a message carries it; when one does, the whole string is
            // replaced.
            if (pb.ShouldSerializeIncrements()) Increments = pb.Increments;
        }
    }
}
