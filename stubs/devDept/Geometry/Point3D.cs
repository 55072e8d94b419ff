// Stand-in for the devDept library's 3D point (devDept.Geometry.Point3D): a mutable point in memory.
using System;

namespace devDept.Geometry
{
    public class Point3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3D() { }

        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>The vector from the origin to this point.</summary>
        public Vector3D AsVector => new Vector3D(X, Y, Z);

        public static Point3D operator -(Point3D a, Point3D b) => new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        internal double DistanceTo(Point3D other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        internal Point3D Offset(Vector3D v, double factor) => new Point3D(X + v.X * factor, Y + v.Y * factor, Z + v.Z * factor);

        public override string ToString() => $"{X}, {Y}, {Z}";
    }
}
