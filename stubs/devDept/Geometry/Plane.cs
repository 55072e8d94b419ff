// Stand-in for the devDept library's plane (devDept.Geometry.Plane): an origin and an orthonormal
// frame, AxisZ being the normal (AxisX x AxisY).
using System;

namespace devDept.Geometry
{
    public class Plane
    {
        public Point3D Origin { get; }
        public Vector3D AxisX { get; }
        public Vector3D AxisY { get; }
        public Vector3D AxisZ { get; }

        /// <summary>A plane through origin, spanned by xAxis and the part of yAxis square to it.</summary>
        public Plane(Point3D origin, Vector3D xAxis, Vector3D yAxis)
        {
            Origin = new Point3D(origin.X, origin.Y, origin.Z);
            AxisX = xAxis.Normalized();
            AxisZ = Vector3D.Cross(AxisX, yAxis).Normalized();
            AxisY = Vector3D.Cross(AxisZ, AxisX);
        }

        /// <summary>A plane through origin with the given normal; its in-plane axes are chosen.</summary>
        public Plane(Point3D origin, Vector3D normal)
        {
            Origin = new Point3D(origin.X, origin.Y, origin.Z);
            AxisZ = normal.Normalized();
            // The world axis least aligned with the normal gives a well-conditioned in-plane X.
            Vector3D helper = Math.Abs(AxisZ.Z) < 0.9 ? Vector3D.AxisZ : Vector3D.AxisX;
            AxisX = Vector3D.Cross(helper, AxisZ).Normalized();
            AxisY = Vector3D.Cross(AxisZ, AxisX);
        }

        public static Plane XY => new Plane(new Point3D(), Vector3D.AxisX, Vector3D.AxisY);
        public static Plane XZ => new Plane(new Point3D(), Vector3D.AxisX, Vector3D.AxisZ);
        public static Plane YZ => new Plane(new Point3D(), Vector3D.AxisY, Vector3D.AxisZ);

        /// <summary>Signed distance of a point from the plane, positive on the normal's side.</summary>
        internal double DistanceTo(Point3D p) =>
            (p.X - Origin.X) * AxisZ.X + (p.Y - Origin.Y) * AxisZ.Y + (p.Z - Origin.Z) * AxisZ.Z;

        internal Point3D PointAt(double u, double v) =>
            Origin.Offset(AxisX, u).Offset(AxisY, v);

        /// <summary>The parameters (u, v) of a point's projection on the plane.</summary>
        internal void Project(Point3D p, out double u, out double v)
        {
            var d = (p - Origin).AsVector;
            u = Vector3D.Dot(d, AxisX);
            v = Vector3D.Dot(d, AxisY);
        }

        /// <summary>Where the line through origin along direction meets the plane; false when parallel.</summary>
        internal bool Intersect(Point3D origin, Vector3D direction, out Point3D point)
        {
            point = null;
            double denominator = Vector3D.Dot(direction, AxisZ);
            if (Math.Abs(denominator) < 1e-12)
                return false;
            double t = -DistanceTo(origin) / denominator;
            point = origin.Offset(direction, t);
            return true;
        }
    }
}
