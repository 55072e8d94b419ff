namespace Solsarel.Cnc.Interp.Gui
{
    using System;
    using Solsarel.Core.Numeric;

    /// <summary>
    /// A point of the program picked in an NC display: the block and motion it lies on, how far
    /// along that motion it is (0 at its start, 1 at its end), and the picked point itself.
    /// </summary>
    public class NcSelection
    {
        public NcSelection(NcCodeBlock block, NcFeed feed, Position xyzNearFeed, double progress)
        {
            this.Block = block;
            this.Feed = feed;
            this.XyzNearFeed = xyzNearFeed;
            this.Progress = progress;
        }

        public NcCodeBlock Block { get; }

        public NcFeed Feed { get; }

        /// <summary>
        /// The picked point; only X, Y and Z are meaningful.
        /// </summary>
        public Position XyzNearFeed { get; }

        public double Progress { get; }

        /// <summary>
        /// The position on the motion at Progress with every axis, in the program's work
        /// coordinates, so the machine can be sent there. Without a motion it is the picked point.
        /// </summary>
        public Position GetMachinePosition()
        {
            if (this.Feed?.StartPosition == null || this.Feed.EndPosition == null)
            {
                return this.XyzNearFeed == null ? null : new Position(this.XyzNearFeed);
            }

            double t = Math.Max(0d, Math.Min(1d, this.Progress));
            Position start = this.Feed.StartPosition;
            Position end = this.Feed.EndPosition;
            Position linear = start + (end - start).GetScaled(t, t);
            if (!(this.Feed is NcArcFeed arc) || arc.CenterPosition == null)
            {
                return linear;
            }

            // The two in-plane axes follow the arc; the others (the helix axis and the rotary
            // axes) move in proportion, as on the straight line.
            int first = arc.Plane == NcInterpPlane.YZ || arc.Plane == NcInterpPlane.YZRotary ? 1
                : arc.Plane == NcInterpPlane.ZX || arc.Plane == NcInterpPlane.ZXRotary ? 2 : 0;
            int second = (first + 1) % 3;
            double[] s = { start.X, start.Y, start.Z };
            double[] e = { end.X, end.Y, end.Z };
            double[] c = { arc.CenterPosition.X, arc.CenterPosition.Y, arc.CenterPosition.Z };
            double a0 = Math.Atan2(s[second] - c[second], s[first] - c[first]);
            double a1 = Math.Atan2(e[second] - c[second], e[first] - c[first]);
            double sweep = GetSweep(a0, a1, arc.Turn, arc.Direction);
            double angle = a0 + sweep * t;
            double radius = Math.Sqrt(Math.Pow(s[first] - c[first], 2) + Math.Pow(s[second] - c[second], 2));
            double[] p = { linear.X, linear.Y, linear.Z };
            p[first] = c[first] + radius * Math.Cos(angle);
            p[second] = c[second] + radius * Math.Sin(angle);
            return new Position(p[0], p[1], p[2], linear.A, linear.B, linear.C, linear.U, linear.V, linear.W);
        }

        /// <summary>
        /// Signed angle from start to end in radians: positive counterclockwise, with a full turn
        /// for each turn beyond the first and for an arc that ends where it starts.
        /// </summary>
        private static double GetSweep(double startAngle, double endAngle, int turn, NcArcDirection direction)
        {
            const double fullTurn = 2 * Math.PI;
            int extraTurns = Math.Max(0, Math.Abs(turn) - 1);
            if (direction == NcArcDirection.CounterClockwise)
            {
                double sweep = endAngle - startAngle;
                while (sweep <= 1e-12)
                {
                    sweep += fullTurn;
                }

                return sweep + extraTurns * fullTurn;
            }

            double cwSweep = startAngle - endAngle;
            while (cwSweep <= 1e-12)
            {
                cwSweep += fullTurn;
            }

            return -(cwSweep + extraTurns * fullTurn);
        }
    }
}
