/*
 * Holds one work coordinate offset as an index into MachineStrings.WorkCoordinates plus a unitized
 * position. It can build an equivalent offset expressed in other linear and angular units, and two
 * offsets compare equal by index and position values.
 */
using System;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Offsets.Work
{
    public class WorkOffset : IEquatable<WorkOffset>
    {
        public int Index { get; }
        /// <summary>
        /// Looked up from the shared WorkCoordinates table on every read, so it depends on Index
        /// staying within the range the constructor checks.
        /// </summary>
        public string Name { get { return MachineStrings.WorkCoordinates[Index]; } }
        /// <summary>Coordinate system offset.</summary>
        public UnitizedPosition Offset { get; }

        public WorkOffset(int index, UnitizedPosition offset)
        {
            // Valid range is 1 to Length - 1 inclusive, the same as MachineWorkOffsetCommand; a
            // null offset throws as well.
            if (index < 1 || index > MachineStrings.WorkCoordinates.Length - 1)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            Index = index;
            Offset = offset ?? throw new ArgumentNullException("offset");
        }

        /// <summary>
        /// Starts from a new UnitizedPosition in the current units, then rescales the linear and
        /// the angular parts in separate steps, each only when its unit differs, so passing the
        /// current units gives an equal offset.
        /// </summary>
        public WorkOffset GetInNewUnits(UnitDetail linearUnits, UnitDetail angularUnits)
        {
            /* request for target system */
            var newOffset = new UnitizedPosition(
                Offset.LinearUnits,
                Offset.AngularUnits,
                new Position(Offset.Position));
            if (linearUnits != newOffset.LinearUnits)
            {
                // GetConversionTo gives the factor from the old linear unit to the target; only
                // linear components are scaled here and the angular unit is kept.
                newOffset = new UnitizedPosition(
                    linearUnits,
                    newOffset.AngularUnits,
                    newOffset.Position.GetScaledLinear(newOffset.LinearUnits.GetConversionTo(linearUnits)));
            }
            if (angularUnits != newOffset.AngularUnits)
            {
                newOffset = new UnitizedPosition(
                    newOffset.LinearUnits,
                    angularUnits,
                    newOffset.Position.GetScaledAngular(newOffset.AngularUnits.GetConversionTo(angularUnits)));
            }

            return new WorkOffset(Index, newOffset);
        }

        #region IEquatable

        public bool Equals(WorkOffset other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equal only when the index matches and ValueEquals holds for the positions.
            return Index == other.Index && Offset.ValueEquals(other.Offset);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WorkOffset);
        }

        /// <summary>
        /// Hashes only Index, which Equals always requires to match, so equal offsets share a hash;
        /// offsets at the same index collide but still compare correctly.
        /// </summary>
        public override int GetHashCode()
        {
            return Index.GetHashCode();
        }

        /// <summary>
        /// Object.Equals handles null on either side before calling the overridden Equals, so two
        /// nulls compare equal and one null compares unequal.
        /// </summary>
        public static bool operator ==(WorkOffset left, WorkOffset right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(WorkOffset left, WorkOffset right)
        {
            return !Object.Equals(left, right);
        }

        #endregion
    }
}
