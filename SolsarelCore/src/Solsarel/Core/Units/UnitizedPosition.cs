using System;
using Newtonsoft.Json;
using Solsarel.Core.Numeric;

namespace Solsarel.Core.Units
{
    /// <summary>
    /// A nine-axis position with the units of its linear (XYZ, UVW) and angular (ABC) axes.
    /// </summary>
    public class UnitizedPosition
    {
        /// <summary>Tolerance of the value comparisons: 10^9 allows 0.000000001.</summary>
        public static readonly double VALUE_SCALED_VARIANCE = Math.Pow(10, 9);

        public UnitDetail LinearUnits { get; }

        public UnitDetail AngularUnits { get; }

        public Position Position { get; }

        [JsonConstructor]
        public UnitizedPosition(UnitDetail linearUnits, UnitDetail angularUnits, Position position)
        {
            LinearUnits = linearUnits;
            AngularUnits = angularUnits;
            Position = position ?? new Position();
        }

        public UnitizedPosition(UnitizedPosition other)
            : this(other.LinearUnits, other.AngularUnits, new Position(other.Position))
        {
        }

        /// <summary>The same position expressed in the given units (this one is unchanged).</summary>
        public UnitizedPosition GetInNewUnits(UnitDetail linearUnits, UnitDetail angularUnits)
        {
            double linear = LinearUnits == null || linearUnits == null ? 1.0 : LinearUnits.GetConversionTo(linearUnits);
            double angular = AngularUnits == null || angularUnits == null ? 1.0 : AngularUnits.GetConversionTo(angularUnits);
            return new UnitizedPosition(linearUnits ?? LinearUnits, angularUnits ?? AngularUnits, Position.GetScaled(linear, angular));
        }

        /// <summary>
        /// True when both hold the same position. With <paramref name="convertUnits"/> the other
        /// is first expressed in this one's units; without it the units must be the same too.
        /// </summary>
        public bool ValueEquals(UnitizedPosition other, bool convertUnits = false)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (convertUnits)
            {
                other = other.GetInNewUnits(LinearUnits, AngularUnits);
            }
            else if (!Equals(LinearUnits, other.LinearUnits) || !Equals(AngularUnits, other.AngularUnits))
            {
                return false;
            }

            return Position.IsEqual(other.Position, VALUE_SCALED_VARIANCE);
        }

        public override string ToString() => $"{Position} [{LinearUnits?.Abbreviation}, {AngularUnits?.Abbreviation}]";
    }
}
