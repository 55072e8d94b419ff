using Solsarel.Core.Numeric;

namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Provides the hinted probe position for a round touch probe. This type represents a round touch probe
    /// </summary>
    public class RoundProbeHinter : IProbeHintProvider
    {
        /// <summary>
        /// The diameter of the round touch probe
        /// </summary>
        public double Diameter { get; }

        /// <summary>
        /// Initializes the Round touch probe hint obtainer with the given diameter
        /// </summary>
        /// <param name="diameter">The diameter of the round touch probe</param>
        public RoundProbeHinter(double diameter)
        {
            Diameter = diameter;
        }

        /// <summary>
        /// Given the parameters, gets the hinted value for the probe
        /// </summary>
        /// <param name="toolPosition">The position of the tool</param>
        /// <param name="tubeAxis">The tube axis of the tube being probed</param>
        /// <param name="toolAxis">The axis that is normal to the face of the circle, points towards the tool</param>
        /// <returns>The hinted value for the probe</returns>
        public Position GetProbedPosition(Position toolPosition, Position tubeAxis, Position toolAxis)
        {
            // The height is always the probe radius, so the tube and tool axes have no effect for
            // a round probe.
            return new Position(toolPosition.X, toolPosition.Y, Diameter / 2, toolPosition.A, toolPosition.B, toolPosition.C, 0.0, 0.0, 0.0);
        }
    }
}
