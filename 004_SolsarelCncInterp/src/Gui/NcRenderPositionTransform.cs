using System;
using Solsarel.Core.Numeric;

namespace Solsarel.Cnc.Interp.Gui
{
    /// <summary>
    /// Maps program positions to the points the NC graphic display draws, and places the tool.
    ///
    /// The rotary axis B turns the part (the tube) about the machine Y axis. A program point with a
    /// given B is drawn in the part's own frame (toolpath space), turned back by B, so the path is
    /// the shape cut on the part; the part is then shown turned by the machine's current B
    /// (<see cref="GetToolpathTransformation"/>). An inverted rotary axis turns the other way. This
    /// is the inverse of the post-processor, which writes XYZ turned by -B.
    ///
    /// A tilting head (A and C) is the two-joint chain its <see cref="NcTiltKinematicsProfile"/>
    /// describes in Denavit-Hartenberg terms: joint 1 turns C about the machine Z; the second
    /// joint sits Joint2SOffset along and Joint2AOffset across it, its axis twisted by
    /// Joint2Alpha, and turns A; the tool tip is (ToolX, ToolY, ToolZ) in the second joint's frame.
    /// With tilt kinematics enabled the controller's XYZ is the tool tip; without them XYZ is the
    /// head's, and the tip lies off it by how far the chain at (A, C) moves it from where it is at
    /// A = C = 0. Profile lengths are in machine units and are scaled into the position's units.
    /// </summary>
    public static class NcRenderPositionTransform
    {
        /// <summary>The point drawn for a program position: the tool tip, in toolpath space.</summary>
        public static Position Transform(Position position, bool rotaryInverted, bool tiltKinematicsEnabled, NcTiltKinematicsProfile profile, double machineToProgramLinearScale)
        {
            double[] tip = GetTip(position, tiltKinematicsEnabled, profile, machineToProgramLinearScale);
            double[] drawn = Apply(GetToolpathTransformation(-position.B, rotaryInverted), tip);
            return new Position(drawn[0], drawn[1], drawn[2], position.A, position.B, position.C, position.U, position.V, position.W);
        }

        /// <summary>
        /// A position of one kinematics mode re-expressed in the other, the machine staying where it
        /// is: switching them on moves XYZ to the tool tip, switching them off back to the head.
        /// </summary>
        public static Position RebaseForKinematicsSwitch(Position position, bool wasEnabled, bool isEnabled, NcTiltKinematicsProfile profile, double machineToProgramLinearScale)
        {
            var rebased = new Position(position);
            if (profile == null || wasEnabled == isEnabled)
            {
                return rebased;
            }

            double[] offset = GetTipOffset(position, profile, machineToProgramLinearScale);
            double sign = isEnabled ? 1 : -1;
            rebased.X += sign * offset[0];
            rebased.Y += sign * offset[1];
            rebased.Z += sign * offset[2];
            return rebased;
        }

        /// <summary>
        /// The 4x4 transformation that places the tool model (tip at its origin, pointing down -Z
        /// at rest) at the tool tip, turned by the head's A and C when the machine has them.
        /// </summary>
        public static double[,] GetToolTransformation(Position position, bool hasXrTiltAxes, bool tiltKinematicsEnabled, NcTiltKinematicsProfile profile, double machineToRenderLinearScale)
        {
            double[,] rotation = Identity();
            double[] tip = { position.X, position.Y, position.Z };
            if (hasXrTiltAxes)
            {
                // The head's turn from its rest pose; without a profile A turns about X and C about Z.
                rotation = profile == null
                    ? Multiply(RotationZ(position.C), RotationX(position.A))
                    : Multiply(GetChainRotation(position.A, position.C, profile), Transpose(GetChainRotation(0, 0, profile)));
                tip = GetTip(position, tiltKinematicsEnabled, profile, machineToRenderLinearScale);
            }

            return ToMatrix4(rotation, tip);
        }

        /// <summary>
        /// The 4x4 transformation from toolpath space to the machine for the rotary axis at angle b
        /// (degrees): a turn about Y by -b, or by b when the axis is inverted.
        /// </summary>
        public static double[,] GetToolpathTransformation(double b, bool rotaryInverted)
        {
            return ToMatrix4(RotationY(rotaryInverted ? b : -b), new double[3]);
        }

        private static double[] GetTip(Position position, bool tiltKinematicsEnabled, NcTiltKinematicsProfile profile, double linearScale)
        {
            double[] tip = { position.X, position.Y, position.Z };
            if (tiltKinematicsEnabled || profile == null)
            {
                return tip;
            }

            double[] offset = GetTipOffset(position, profile, linearScale);
            return new[] { tip[0] + offset[0], tip[1] + offset[1], tip[2] + offset[2] };
        }

        /// <summary>How far the tip at (A, C) lies from where it lies at A = C = 0.</summary>
        private static double[] GetTipOffset(Position position, NcTiltKinematicsProfile profile, double linearScale)
        {
            double[] turned = GetChainTip(position.A, position.C, profile);
            double[] rest = GetChainTip(0, 0, profile);
            return new[] { (turned[0] - rest[0]) * linearScale, (turned[1] - rest[1]) * linearScale, (turned[2] - rest[2]) * linearScale };
        }

        private static double[] GetChainTip(double a, double c, NcTiltKinematicsProfile profile)
        {
            double[] tool = { profile.ToolX, profile.ToolY, profile.ToolZ };
            double[] inSecondJoint = Apply(Multiply(RotationX(profile.Joint2Alpha), RotationZ(a)), tool);
            double[] inFirstJoint = { inSecondJoint[0] + profile.Joint2AOffset, inSecondJoint[1], inSecondJoint[2] + profile.Joint2SOffset };
            return Apply(RotationZ(c), inFirstJoint);
        }

        private static double[,] GetChainRotation(double a, double c, NcTiltKinematicsProfile profile)
        {
            return Multiply(RotationZ(c), Multiply(RotationX(profile.Joint2Alpha), RotationZ(a)));
        }

        private static double[,] RotationX(double degrees)
        {
            double r = degrees * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
            return new[,] { { 1, 0, 0 }, { 0, cos, -sin }, { 0, sin, cos } };
        }

        private static double[,] RotationY(double degrees)
        {
            double r = degrees * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
            return new[,] { { cos, 0, sin }, { 0, 1, 0 }, { -sin, 0, cos } };
        }

        private static double[,] RotationZ(double degrees)
        {
            double r = degrees * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
            return new[,] { { cos, -sin, 0 }, { sin, cos, 0 }, { 0, 0, 1 } };
        }

        private static double[,] Identity() => new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

        private static double[,] Multiply(double[,] a, double[,] b)
        {
            var product = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        product[i, j] += a[i, k] * b[k, j];
            return product;
        }

        private static double[,] Transpose(double[,] m)
        {
            var transposed = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    transposed[i, j] = m[j, i];
            return transposed;
        }

        /// <summary>A 3x3 rotation (the upper-left block of a 4x4) or a 4x4 transformation applied to a point.</summary>
        private static double[] Apply(double[,] m, double[] v)
        {
            var result = new double[3];
            for (int i = 0; i < 3; i++)
                result[i] = m[i, 0] * v[0] + m[i, 1] * v[1] + m[i, 2] * v[2] + (m.GetLength(1) > 3 ? m[i, 3] : 0);
            return result;
        }

        private static double[,] ToMatrix4(double[,] rotation, double[] translation)
        {
            var m = new double[4, 4];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    m[i, j] = rotation[i, j];
                m[i, 3] = translation[i];
            }
            m[3, 3] = 1;
            return m;
        }
    }
}
