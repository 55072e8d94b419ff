/*
 * Immutable tool table entry: an index, a required unitized offset, and optional pocket, diameter,
 * description, orientation and two angles, all fixed at construction.
 */
namespace Solsarel.Cnc.Interp
{
    using Solsarel.Core.Units;

    public class InterpToolOffset
    {
        /// <summary>
        /// Only offset is checked, and a null offset throws ArgumentNullException; the other
        /// arguments default to zero or null. Note that backAngle comes before frontAngle in the
        /// parameter order.
        /// </summary>
        public InterpToolOffset(int index, UnitizedPosition offset, int pocket = 0, double diameter = 0, string description = null, int orientation = 0, double backAngle = 0, double frontAngle = 0)
        {
            this.Index = index;
            this.Offset = offset ?? throw new System.ArgumentNullException(nameof(offset));
            this.Pocket = pocket;
            this.Diameter = diameter;
            this.Description = description;
            this.Orientation = orientation;
            this.FrontAngle = frontAngle;
            this.BackAngle = backAngle;
        }

        public int Index { get; }

        public int Pocket { get; }

        public UnitizedPosition Offset { get; }

        public double Diameter { get; }

        public string Description { get; }

        /// <summary>
        /// LatheMill orientation field, ignored for mill tool settings
        /// </summary>
        public int Orientation { get; }

        public double BackAngle {  get; }
        public double FrontAngle { get;  }
    }
}
