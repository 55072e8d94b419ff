/*
 * Immutable pair of a parameter value and the position transformed for it, one point of a
 * subdivided rotary line.
 */
using Solsarel.Core.Numeric;

namespace Solsarel.Cnc.Interp.Gui
{
    public sealed class NcRotaryLineSubdivisionPoint
    {
        public double Parameter { get; }

        public Position TransformedPosition { get; }

        public NcRotaryLineSubdivisionPoint(double parameter, Position transformedPosition)
        {
            Parameter = parameter;
            TransformedPosition = transformedPosition;
        }
    }
}
