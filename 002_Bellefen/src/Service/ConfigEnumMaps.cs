/*
 * Translates machine-configuration enums between the core model and the protocol-buffer messages
 * in both directions. The methods are extension methods overloaded by receiver type, so callers
 * write value.MapToPbEnum() or pbValue.MapFromPbEnum(). Each pair pairs up members with matching
 * names, so a named value sent out and read back comes back unchanged. Any value not matched
 * explicitly falls to one fixed fallback instead of throwing.
 */
namespace Bellefen.Service
{
    internal static class ConfigEnumMaps
    {
        /// <summary>
        /// Identity, Forward and Inverse map one to one. Both and any value outside the named
        /// members reach the default arm and become KinTypeBoth, so no input throws.
        /// </summary>
        internal static ProtocolBuffers.EmcKinematicsType MapToPbEnum(this Bellefen.Core.KinematicsType kt)
        {
            switch (kt)
            {
                case Bellefen.Core.KinematicsType.Identity:
                    return ProtocolBuffers.EmcKinematicsType.KinTypeIdentity;
                case Bellefen.Core.KinematicsType.Forward:
                    return ProtocolBuffers.EmcKinematicsType.KinTypeForward;
                case Bellefen.Core.KinematicsType.Inverse:
                    return ProtocolBuffers.EmcKinematicsType.KinTypeInverse;
                default:
                    return ProtocolBuffers.EmcKinematicsType.KinTypeBoth;
            }
        }

        /// <summary>
        /// This is the reverse of the method above. An unrecognised wire value is read as Both, the
        /// same fallback the outgoing direction uses.
        /// </summary>
        internal static Core.KinematicsType MapFromPbEnum(this ProtocolBuffers.EmcKinematicsType kt)
        {
            switch (kt)
            {
                case ProtocolBuffers.EmcKinematicsType.KinTypeIdentity:
                    return Core.KinematicsType.Identity;
                case ProtocolBuffers.EmcKinematicsType.KinTypeForward:
                    return Core.KinematicsType.Forward;
                case ProtocolBuffers.EmcKinematicsType.KinTypeInverse:
                    return Core.KinematicsType.Inverse;
                default:
                    return Core.KinematicsType.Both;
            }
        }

        /// <summary>
        /// Only Actual is tested. Every other value, including an undefined cast, is sent as
        /// Commanded.
        /// </summary>
        internal static ProtocolBuffers.EmcPositionFeedbackType MapToPbEnum(this Bellefen.Core.PositionFeedbackType pf)
        {
            if (pf == Core.PositionFeedbackType.Actual) return ProtocolBuffers.EmcPositionFeedbackType.EmcPositionFeedbackActual;
            else return ProtocolBuffers.EmcPositionFeedbackType.EmcPositionFeedbackCommanded;
        }

        /// <summary>
        /// This is the reverse of the method above, with Commanded as the result for anything other
        /// than the Actual wire value.
        /// </summary>
        internal static Bellefen.Core.PositionFeedbackType MapFromPbEnum(this ProtocolBuffers.EmcPositionFeedbackType pf)
        {
            if (pf == ProtocolBuffers.EmcPositionFeedbackType.EmcPositionFeedbackActual) return Bellefen.Core.PositionFeedbackType.Actual;
            else return Bellefen.Core.PositionFeedbackType.Commanded;
        }

        /// <summary>
        /// Machine is the only value tested, and all others become Relative.
        /// </summary>
        internal static ProtocolBuffers.EmcPositionOffsetType MapToPbEnum(this Bellefen.Core.PositionOffsetType po)
        {
            if (po == Core.PositionOffsetType.Machine) return ProtocolBuffers.EmcPositionOffsetType.EmcPositionOffsetMachine;
            else return ProtocolBuffers.EmcPositionOffsetType.EmcPositionOffsetRelative;
        }

        /// <summary>
        /// The reverse mapping falls back to Relative for any wire value other than
        /// EmcPositionOffsetMachine.
        /// </summary>
        internal static Bellefen.Core.PositionOffsetType MapFromPbEnum(this ProtocolBuffers.EmcPositionOffsetType po)
        {
            if (po == ProtocolBuffers.EmcPositionOffsetType.EmcPositionOffsetMachine) return Bellefen.Core.PositionOffsetType.Machine;
            else return Bellefen.Core.PositionOffsetType.Relative;
        }

        /// <summary>
        /// Linear is tested here, and every other axis type is sent as Angular. The reverse method
        /// below likewise reads any non-linear wire value as Angular.
        /// </summary>
        internal static ProtocolBuffers.EmcAxisType MapToPbEnum(this Bellefen.Core.AxisType at)
        {
            if (at == Core.AxisType.Linear) return ProtocolBuffers.EmcAxisType.EmcAxisLinear;
            else return ProtocolBuffers.EmcAxisType.EmcAxisAngular;
        }

        internal static Bellefen.Core.AxisType MapFromPbEnum(this ProtocolBuffers.EmcAxisType at)
        {
            if (at == ProtocolBuffers.EmcAxisType.EmcAxisLinear) return Bellefen.Core.AxisType.Linear;
            else return Bellefen.Core.AxisType.Angular;
        }
    }
}
