// Stand-in for the devDept library's circle entity (devDept.Velsadex.Entities.Circle): a circle about
// the plane's origin, and the band region of its offsets that part 018's sample part is built from.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class Circle : Entity
    {
        public Plane Plane { get; }
        public double Radius { get; }

        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        /// <summary>
        /// The region between the circle offset outwards and inwards by the offset's size (a disc when
        /// the inward offset reaches the centre), tessellated so no chord strays more than tolerance.
        /// </summary>
        public Region OffsetToRegion(double offset, double tolerance)
        {
            double outer = Radius + Math.Abs(offset);
            double inner = Radius - Math.Abs(offset);
            int segments = SegmentCount(outer, tolerance);
            var contours = new List<Point3D[]> { Tessellate(outer, segments, false) };
            if (inner > 0)
                contours.Add(Tessellate(inner, segments, true));
            return new Region(Plane, contours);
        }

        private static int SegmentCount(double radius, double tolerance)
        {
            if (tolerance <= 0 || tolerance >= radius)
                return 16;
            // The sagitta of a chord spanning angle a is r(1 - cos(a/2)).
            double angle = 2 * Math.Acos(1 - tolerance / radius);
            return Math.Max(16, (int)Math.Ceiling(2 * Math.PI / angle));
        }

        private Point3D[] Tessellate(double radius, int segments, bool clockwise)
        {
            var points = new Point3D[segments];
            for (int i = 0; i < segments; i++)
            {
                double angle = (clockwise ? -1 : 1) * 2 * Math.PI * i / segments;
                points[i] = Plane.PointAt(radius * Math.Cos(angle), radius * Math.Sin(angle));
            }
            return points;
        }

        internal override IEnumerable<Point3D> GetVertices() => Tessellate(Radius, 64, false);
    }
}
