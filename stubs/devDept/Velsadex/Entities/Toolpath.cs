// Stand-in for the devDept library's tool-path entity (devDept.Velsadex.Entities.Toolpath): a list of
// linear and circular motions, kept for their geometry; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class Toolpath : Entity
    {
        public enum motionType
        {
            Rapid,
            Linear,
            CW,
            CCW
        }

        public abstract class Motion
        {
            internal motionType Type { get; }
            internal double FeedRate { get; }
            internal double SpindleSpeed { get; }
            internal string Label { get; }

            protected Motion(motionType type, double feedRate, double spindleSpeed, string label)
            {
                Type = type;
                FeedRate = feedRate;
                SpindleSpeed = spindleSpeed;
                Label = label;
            }

            internal abstract IEnumerable<Point3D> GetPoints();
        }

        public class LinearMotion : Motion
        {
            internal Point3D Start { get; }
            internal Point3D End { get; }

            public LinearMotion(Point3D start, Point3D end, motionType type, double feedRate, double spindleSpeed, string label)
                : base(type, feedRate, spindleSpeed, label)
            {
                Start = start;
                End = end;
            }

            internal override IEnumerable<Point3D> GetPoints()
            {
                yield return Start;
                yield return End;
            }
        }

        /// <summary>An arc about the plane's origin, over the angle domain (which may run downwards).</summary>
        public class CircularMotion : Motion
        {
            private const int SAMPLES = 32;

            internal Plane Plane { get; }
            internal double Radius { get; }
            internal Interval Domain { get; }

            public CircularMotion(Plane plane, double radius, Interval domain, motionType type, double feedRate, double spindleSpeed, string label)
                : base(type, feedRate, spindleSpeed, label)
            {
                Plane = plane;
                Radius = radius;
                Domain = domain;
            }

            internal override IEnumerable<Point3D> GetPoints()
            {
                // Full turns beyond the first add no new extent.
                double sweep = Domain.T1 - Domain.T0;
                if (Math.Abs(sweep) > 2 * Math.PI)
                    sweep = Math.Sign(sweep) * 2 * Math.PI;
                for (int i = 0; i <= SAMPLES; i++)
                {
                    double angle = Domain.T0 + sweep * i / SAMPLES;
                    yield return Plane.PointAt(Radius * Math.Cos(angle), Radius * Math.Sin(angle));
                }
            }
        }

        internal IReadOnlyList<Motion> Motions { get; }
        /// <summary>
        /// The stub reads neither RapidColor nor ShowPoints, because it draws nothing, whereas the
        /// library draws the tool path with them.
        /// </summary>
        public Color RapidColor { get; set; } = Color.Black;
        public bool ShowPoints { get; set; } = true;

        public Toolpath(IList<Motion> motions)
        {
            Motions = motions.ToList();
        }

        internal override IEnumerable<Point3D> GetVertices() => Motions.SelectMany(m => m.GetPoints());
    }
}
