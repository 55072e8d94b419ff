/*
 * Extension methods that translate between the client unit enums and the protobuf unit enums in
 * both directions. Each switch names some values and sends every other value to a fallback: inches
 * for linear units, grads for angles and minutes for time. LinearUnits pairs with two message
 * enums, canon units and linear units, and the MapFromPbEnum overloads are chosen by argument
 * type.
 */
using static Bellefen.ProtocolBuffers.EmcCanonUnitsType;
using static Bellefen.ProtocolBuffers.EmcAngularUnitsType;
using static Bellefen.ProtocolBuffers.EmcTimeUnitsType;

namespace Bellefen.Core
{
    public static class UnitEnumMaps
    {
        /// <summary>
        /// Example: LinearUnits.IN matches no case and falls to the default, giving
        /// CANON_UNITS_INCHES. MapFromPbEnum maps that back to LinearUnits.IN, so MM, CM and IN
        /// each round-trip.
        /// </summary>
        public static ProtocolBuffers.EmcCanonUnitsType MapToCanonUnitsPbEnum(this LinearUnits lu)
        {
            switch (lu)
            {
                case LinearUnits.MM:
                    return CANON_UNITS_MM;
                case LinearUnits.CM:
                    return CANON_UNITS_CM;
                default:
                    return CANON_UNITS_INCHES;
            }
        }

        /// <summary>
        /// Any message value other than MM or CM, including one the client enum has no case for,
        /// becomes inches.
        /// </summary>
        public static LinearUnits MapFromPbEnum(this ProtocolBuffers.EmcCanonUnitsType lu)
        {
            switch (lu)
            {
                case CANON_UNITS_MM:
                    return LinearUnits.MM;
                case CANON_UNITS_CM:
                    return LinearUnits.CM;
                default:
                    return LinearUnits.IN;
            }
        }
        
        /// <summary>
        /// Same mapping as the canon version, but for the linear-units message enum. Its constants
        /// are written fully qualified because there is no using static for that type.
        /// </summary>
        public static ProtocolBuffers.EmcLinearUnitsType MapToLinearUnitsPbEnum(this LinearUnits lu)
        {
            switch (lu)
            {
                case LinearUnits.MM:
                    return ProtocolBuffers.EmcLinearUnitsType.LINEAR_UNITS_MM;
                case LinearUnits.CM:
                    return ProtocolBuffers.EmcLinearUnitsType.LINEAR_UNITS_CM;
                default:
                    return ProtocolBuffers.EmcLinearUnitsType.LINEAR_UNITS_INCH;
            }
        }

        public static LinearUnits MapFromPbEnum(this ProtocolBuffers.EmcLinearUnitsType lu)
        {
            switch (lu)
            {
                case ProtocolBuffers.EmcLinearUnitsType.LINEAR_UNITS_MM:
                    return LinearUnits.MM;
                case ProtocolBuffers.EmcLinearUnitsType.LINEAR_UNITS_CM:
                    return LinearUnits.CM;
                default:
                    return LinearUnits.IN;
            }
        }

        /// <summary>
        /// Degree and Radian map directly; any other AngularUnits value becomes ANGULAR_UNITS_GRAD,
        /// and the reverse method below mirrors that fallback.
        /// </summary>
        public static ProtocolBuffers.EmcAngularUnitsType MapToPbEnum(this AngularUnits au)
        {
            switch (au)
            {
                case AngularUnits.Degree:
                    return ANGULAR_UNITS_DEG;
                case AngularUnits.Radian:
                    return ANGULAR_UNITS_RAD;
                default:
                    return ANGULAR_UNITS_GRAD;
            }
        }

        public static AngularUnits MapFromPbEnum(this ProtocolBuffers.EmcAngularUnitsType au)
        {
            switch (au)
            {
                case ANGULAR_UNITS_DEG:
                    return AngularUnits.Degree;
                case ANGULAR_UNITS_RAD:
                    return AngularUnits.Radian;
                default:
                    return AngularUnits.Grad;
            }
        }
        
        /// <summary>
        /// Only Second is named; every other TimeUnits value maps to minutes, and MapFromPbEnum
        /// treats every value except TIME_UNITS_SECOND as Minute.
        /// </summary>
        public static ProtocolBuffers.EmcTimeUnitsType MapToPbEnum(this TimeUnits t)
        {
            switch (t)
            {
                case TimeUnits.Second:
                    return TIME_UNITS_SECOND;
                default:
                    return TIME_UNITS_MINUTE;
            }
        }

        public static TimeUnits MapFromPbEnum(this ProtocolBuffers.EmcTimeUnitsType t)
        {
            switch (t)
            {
                case TIME_UNITS_SECOND:
                    return TimeUnits.Second;
                default:
                    return TimeUnits.Minute;
            }
        }
    }
}
