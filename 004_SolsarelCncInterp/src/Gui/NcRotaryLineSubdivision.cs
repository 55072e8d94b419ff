using System;
using System.Collections.Generic;
using Solsarel.Core.Numeric;

namespace Solsarel.Cnc.Interp.Gui
{
    /// <summary>
    /// Splits a straight program move into pieces for drawing. A move that turns a rotary axis
    /// (A, B or C) is a curve once transformed for display, so it is split until no piece strays
    /// from its chord by more than the sagitta tolerance; a move that turns none stays one piece.
    /// </summary>
    public static class NcRotaryLineSubdivision
    {
        /// <summary>At most 2^12 pieces a quarter turn, whatever the tolerance.</summary>
        private const int MAX_DEPTH = 12;

        /// <summary>A quarter turn at most is tested as one span, so a whole turn is never taken for a point.</summary>
        private const double MAX_SPAN_DEGREES = 90.0;

        /// <summary>
        /// The points of the pieces, from the start (parameter 0) to the end (parameter 1); the
        /// parameter is the fraction of the move, every axis moving in proportion.
        /// </summary>
        public static List<NcRotaryLineSubdivisionPoint> Subdivide(Position start, Position end, Func<Position, Position> transform, double sagittaTolerance)
        {
            var points = new List<NcRotaryLineSubdivisionPoint> { new NcRotaryLineSubdivisionPoint(0, transform(start)) };
            double turn = Math.Max(Math.Abs(end.A - start.A), Math.Max(Math.Abs(end.B - start.B), Math.Abs(end.C - start.C)));
            if (turn == 0)
            {
                points.Add(new NcRotaryLineSubdivisionPoint(1, transform(end)));
                return points;
            }

            int spans = (int)Math.Ceiling(turn / MAX_SPAN_DEGREES);
            for (int i = 0; i < spans; i++)
            {
                double t1 = (i + 1) / (double)spans;
                Split(start, end, transform, sagittaTolerance, points[points.Count - 1], new NcRotaryLineSubdivisionPoint(t1, transform(Interpolate(start, end, t1))), 0, points);
            }
            return points;
        }

        private static void Split(Position start, Position end, Func<Position, Position> transform, double tolerance, NcRotaryLineSubdivisionPoint first, NcRotaryLineSubdivisionPoint last, int depth, List<NcRotaryLineSubdivisionPoint> points)
        {
            double tm = (first.Parameter + last.Parameter) / 2;
            var middle = new NcRotaryLineSubdivisionPoint(tm, transform(Interpolate(start, end, tm)));
            if (depth < MAX_DEPTH && DistanceFromChord(middle.TransformedPosition, first.TransformedPosition, last.TransformedPosition) > tolerance)
            {
                Split(start, end, transform, tolerance, first, middle, depth + 1, points);
                Split(start, end, transform, tolerance, middle, last, depth + 1, points);
                return;
            }
            points.Add(last);
        }

        private static Position Interpolate(Position start, Position end, double t)
        {
            var p = new Position();
            for (int axis = 0; axis < 9; axis++)
            {
                p[axis] = start[axis] + (end[axis] - start[axis]) * t;
            }
            return p;
        }

        /// <summary>The distance in XYZ from p to the segment a-b.</summary>
        private static double DistanceFromChord(Position p, Position a, Position b)
        {
            double[] ab = { b.X - a.X, b.Y - a.Y, b.Z - a.Z };
            double[] ap = { p.X - a.X, p.Y - a.Y, p.Z - a.Z };
            double length2 = ab[0] * ab[0] + ab[1] * ab[1] + ab[2] * ab[2];
            double t = length2 == 0 ? 0 : Math.Max(0, Math.Min(1, (ap[0] * ab[0] + ap[1] * ab[1] + ap[2] * ab[2]) / length2));
            double dx = ap[0] - t * ab[0], dy = ap[1] - t * ab[1], dz = ap[2] - t * ab[2];
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
