namespace Solsarel.Cnc.Interp.Gui
{
    /// <summary>
    /// Geometry of a tilting head used to draw the tool path with tilt kinematics: the second
    /// joint's offsets and angle, and the tool tip in the head's frame, all in machine units.
    /// </summary>
    public class NcTiltKinematicsProfile
    {
        public NcTiltKinematicsProfile(double joint2SOffset, double joint2AOffset, double joint2Alpha, double toolX, double toolY, double toolZ)
        {
            this.Joint2SOffset = joint2SOffset;
            this.Joint2AOffset = joint2AOffset;
            this.Joint2Alpha = joint2Alpha;
            this.ToolX = toolX;
            this.ToolY = toolY;
            this.ToolZ = toolZ;
        }

        public double Joint2SOffset { get; }

        public double Joint2AOffset { get; }

        /// <summary>
        /// Angle of the second joint in degrees.
        /// </summary>
        public double Joint2Alpha { get; }

        public double ToolX { get; }

        public double ToolY { get; }

        public double ToolZ { get; }
    }
}
