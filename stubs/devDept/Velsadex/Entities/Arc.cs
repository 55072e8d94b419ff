// Stand-in for the devDept library's arc entity (devDept.Velsadex.Entities.Arc): a circular arc in a
// plane whose origin is the centre, running counter-clockwise about the plane's normal from start to
// end, or clockwise when flipped. Equal start and end make a full circle.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class Arc : Entity
    {
        private const int SAMPLES = 64;
        private readonly double startAngle_;
        private readonly bool clockwise_;

        public Plane Plane { get; }
        public Point3D Center => Plane.Origin;
        public double Radius { get; }

        /// <summary>The sweep from start to end, in (0, 2π].</summary>
        public double AngleInRadians { get; }

        public Point3D StartPoint => PointAtAngle(startAngle_);
        public Point3D EndPoint => PointAtAngle(startAngle_ + (clockwise_ ? -AngleInRadians : AngleInRadians));
        public bool IsCircle => AngleInRadians >= 2 * Math.PI;

        public Arc(Plane plane, Point3D center, double radius, Point3D start, Point3D end, bool flip)
        {
            Plane = new Plane(center, plane.AxisX, plane.AxisY);
            Radius = radius;
            clockwise_ = flip;
            startAngle_ = AngleOf(start);
            double endAngle = AngleOf(end);
            double sweep = flip ? startAngle_ - endAngle : endAngle - startAngle_;
            // Points within a billionth of a turn are the same point: a full circle.
            sweep -= Math.Floor(sweep / (2 * Math.PI)) * 2 * Math.PI;
            AngleInRadians = sweep < 2 * Math.PI * 1e-9 || sweep > 2 * Math.PI * (1 - 1e-9) ? 2 * Math.PI : sweep;
        }

        private double AngleOf(Point3D p)
        {
            Plane.Project(p, out double u, out double v);
            return Math.Atan2(v, u);
        }

        private Point3D PointAtAngle(double angle) => Plane.PointAt(Radius * Math.Cos(angle), Radius * Math.Sin(angle));

        internal override IEnumerable<Point3D> GetVertices()
        {
            double step = (clockwise_ ? -AngleInRadians : AngleInRadians) / SAMPLES;
            for (int i = 0; i <= SAMPLES; i++)
                yield return PointAtAngle(startAngle_ + i * step);
        }
    }
}
