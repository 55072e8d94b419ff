using System;
using System.Linq;
using ReactiveUI;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Offsets.Tooling
{
    /// <summary>
    /// A tool position offset / index combo
    /// </summary>
    public class ToolOffset : IEquatable<ToolOffset>
    {
        /// <summary>
        /// Tolerance passed to IsEqual when comparing diameters.
        /// </summary>
        private static readonly double SCALED_MACH_EPS = Math.Pow(10, 6);

        /// <summary>
        /// Construct a new ToolOffset instance
        /// </summary>
        /// <param name="index">The offset index, must be >= 1</param>
        /// <param name="offset">The offset.  Must include units and pose (axes)</param>
        /// <param name="pocket">Which pocket the tool is in.</param>
        /// <param name="diameter">The tool diameter or null for no value</param>
        /// <param name="description">The tools description or null for no value</param>
        public ToolOffset(int index, UnitizedPosition offset, int pocket, UnitizedValue<double> diameter = null, string description = null)
        {
            if (index < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            this.Index = index;
            this.Offset = offset ?? throw new ArgumentNullException(nameof(offset));
            // A pocket of 0 means the tool sits in the pocket matching its index. For example,
            // tool 7 with pocket 0 gets pocket 7.
            this.Pocket = (pocket == 0) ? index : pocket;
            // When no diameter is given, it defaults to zero in the offset's linear units.
            this.Diameter = diameter ?? new UnitizedValue<double>(offset.LinearUnits, 0);
            this.Description = description;
        }

        /// <summary>
        /// The offset index
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// The pocket number
        /// </summary>
        public int Pocket { get; }

        /// <summary>
        /// The offset of the tool from the chosen reference point
        /// </summary>
        public UnitizedPosition Offset { get; }

        /// <summary>
        /// The diameter of the tool.
        /// </summary>
        public UnitizedValue<double> Diameter { get; }

        /// <summary>
        /// Any desciptive text or comments
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets a new tool offset with the new units, or this tool offset if the units are the same
        /// </summary>
        /// <param name="linearUnits">The new units</param>
        /// <returns>A new tool offset</returns>
        public ToolOffset GetInNewUnits(UnitDetail linearUnits, UnitDetail angularUnits)
        {
            // Always returns a new instance, even when the units already match.
            UnitizedPosition offset = new UnitizedPosition(this.Offset.LinearUnits, this.Offset.AngularUnits, new Position(this.Offset.Position));
            if (linearUnits != offset.LinearUnits)
            {
                // The conversion factor is taken from the original units, not from the copy that
                // may already have been converted.
                offset = new UnitizedPosition(linearUnits, offset.AngularUnits, offset.Position.GetScaledLinear(Offset.LinearUnits.GetConversionTo(linearUnits)));
            }

            if (angularUnits != offset.AngularUnits)
            {
                offset = new UnitizedPosition(offset.LinearUnits, angularUnits, offset.Position.GetScaledAngular(Offset.AngularUnits.GetConversionTo(angularUnits)));
            }

            UnitizedValue<double> diameter = new UnitizedValue<double>(Diameter.Units, Diameter.Value);
            if (diameter.Units != linearUnits)
            {
                diameter = new UnitizedValue<double>(linearUnits, diameter.Units.GetConversionTo(linearUnits) * diameter.Value);
            }

            return new ToolOffset(Index, offset, Pocket, diameter, Description);
        }

        /// <inheritdoc/>
        public bool Equals(ToolOffset other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality ignores Pocket, and diameters in different units are never equal.
            // GetHashCode uses only Index, which stays consistent with this comparison.
            if (this.Index == other.Index &&
                this.Offset.ValueEquals(other.Offset, false) &&
                this.Diameter?.Units == other.Diameter?.Units &&
                Diameter.Value.IsEqual(other.Diameter?.Value ?? 0, SCALED_MACH_EPS) &&
                this.Description == other.Description)
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) => this.Equals(obj as ToolOffset);

        /// <inheritdoc/>
        public override int GetHashCode() => this.Index.GetHashCode();

        /// <inheritdoc/>
        public static bool operator ==(ToolOffset left, ToolOffset right) => Object.Equals(left, right);

        /// <inheritdoc/>
        public static bool operator !=(ToolOffset left, ToolOffset right) => !Object.Equals(left, right);
    }
}
