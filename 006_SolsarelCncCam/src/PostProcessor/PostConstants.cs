/*
 * Shared constants, axis and G-code mode enums, and a tolerance comparison used by the
 * post-processor state classes.
 */
using Solsarel.Core;
using Solsarel.Tech.Plasma;
using DynamicData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using System;

namespace Solsarel.Cnc.Cam.PostProcessor
{
    public static class PostConstants
    {
        public const double INVALIDPOS = -1.0E+13;

        [Flags]
        public enum AxisMask
        {
            /// <summary>
            /// Each axis owns one bit, so masks combine: X|Y|Z gives 7.
            /// </summary>
            X = (1 << 0),
            Y = (1 << 1),
            Z = (1 << 2),
            A = (1 << 3),
            B = (1 << 4),
            C = (1 << 5)
        }

        public enum PostAbsMode
        {
            G90, G91
        }

        public enum PostFeedMode
        {
            G94, G93
        }

        public enum PostMotionType
        {
            Unassigned,
            G00, G01, G02, G03
        }

        /// <summary>
        /// The comparison is strict: with tol 0.001, values exactly 0.001 apart are not equal.
        /// </summary>
        public static bool FuzzyEqual(double d1, double d2, double tol)
        {
            return Math.Abs(d1 - d2) < tol;
        }
    }
}
