using System;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Centralised axis-letter -> trivkins-joint map:
    ///   joint 0 = X, 1 = Y, 2 = Z, 3 = A, 4 = B, 5 = C, 6 = U, 7 = V, 8 = W.
    /// Joints 3-5 (A/B/C) are angular; all others are linear.
    /// </summary>
    public static class TrivkinsAxisMap
    {
        /// <summary>
        /// The position in this string is the joint index, so reordering it renumbers every joint.
        /// </summary>
        private const string Order = "XYZABCUVW";

        /// <summary>First angular joint index (A).</summary>
        public const int AngularJointStart = 3;

        /// <summary>Last angular joint index (C).</summary>
        public const int AngularJointEnd = 5;

        /// <summary>Joint index for a coordinate letter (case-insensitive), or -1 if unknown.</summary>
        public static int JointForCoordinate(string coordinate)
        {
            if (string.IsNullOrWhiteSpace(coordinate))
                return -1;

            // Only the first non-blank character counts. "x2" maps to 0, and an unknown letter
            // gives -1.
            return Order.IndexOf(char.ToUpperInvariant(coordinate.Trim()[0]));
        }

        /// <summary>Coordinate letter for a joint index, or null if the index is out of range.</summary>
        public static string? CoordinateForJoint(int joint)
        {
            if (joint < 0 || joint >= Order.Length)
                return null;

            return Order[joint].ToString();
        }

        /// <summary>
        /// True for an angular (rotary) joint: A (joint 3), B (joint 4) or C (joint 5).
        /// </summary>
        public static bool JointIsAngular(int joint)
        {
            return joint >= AngularJointStart && joint <= AngularJointEnd;
        }
    }
}
