using System;
using Solsarel.Cnc.Machine.Pose;

namespace Solsarel.Cnc.Machine.Bellefen
{
    /// <summary>
    /// Conversions between the controller's (Bellefen) types and the machine types of this
    /// library. Both position types hold the nine axes X Y Z A B C U V W in that order, and both
    /// axis flag sets use one bit per axis in that order, so X is bit 0.
    /// </summary>
    public static class BellefenConversions
    {
        private const string AxisLetters = "XYZABCUVW";

        public static Solsarel.Core.Numeric.Position ConvertToCncPosition(this global::Bellefen.Core.Position position)
        {
            if (position == null)
            {
                return new Solsarel.Core.Numeric.Position();
            }

            return new Solsarel.Core.Numeric.Position(
                position.X, position.Y, position.Z,
                position.A, position.B, position.C,
                position.U, position.V, position.W);
        }

        public static global::Bellefen.Core.Position ConvertToBellefenPosition(this Solsarel.Core.Numeric.Position position)
        {
            if (position == null)
            {
                return new global::Bellefen.Core.Position();
            }

            return new global::Bellefen.Core.Position(
                position.X, position.Y, position.Z,
                position.A, position.B, position.C,
                position.U, position.V, position.W);
        }

        public static AxisPresenceFlags ConvertToCncAxisPresenceFlags(this global::Bellefen.Core.AxisPresenceFlags flags)
        {
            return (AxisPresenceFlags)(int)flags;
        }

        /// <summary>
        /// Reads a list of axis letters such as "XY" or "X Z" (any case, any separator) into flags;
        /// other characters are skipped, and an empty or null list gives None.
        /// </summary>
        public static AxisPresenceFlags ConvertCoordListToPresenceFlags(this string coordinates)
        {
            var flags = AxisPresenceFlags.None;
            if (string.IsNullOrEmpty(coordinates))
            {
                return flags;
            }

            foreach (var c in coordinates.ToUpperInvariant())
            {
                var index = AxisLetters.IndexOf(c);
                if (index >= 0)
                {
                    flags |= (AxisPresenceFlags)(1 << index);
                }
            }

            return flags;
        }

        /// <summary>
        /// The INI axis type ("LINEAR" or "ANGULAR", any case): anything but "ANGULAR" is linear.
        /// </summary>
        public static AxisType ConvertAxisTypeString(this string axisType)
        {
            return string.Equals(axisType?.Trim(), "ANGULAR", StringComparison.OrdinalIgnoreCase)
                ? AxisType.Angular
                : AxisType.Linear;
        }
    }
}
