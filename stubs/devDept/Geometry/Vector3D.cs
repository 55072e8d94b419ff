// Stand-in for the devDept library's 3D vector (devDept.Geometry.Vector3D).
using System;

namespace devDept.Geometry
{
    public class Vector3D : IEquatable<Vector3D>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3D() { }

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        // New instances each time, so a caller that normalizes or scales one changes no shared axis.
        public static Vector3D AxisX => new Vector3D(1, 0, 0);
        public static Vector3D AxisY => new Vector3D(0, 1, 0);
        public static Vector3D AxisZ => new Vector3D(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static double Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        internal static Vector3D Cross(Vector3D a, Vector3D b) =>
            new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>Scales the vector to length one; a zero vector cannot be normalized.</summary>
        public void Normalize()
        {
            double length = Length;
            if (length == 0)
                throw new InvalidOperationException("A zero vector cannot be normalized.");
            X /= length;
            Y /= length;
            Z /= length;
        }

        internal Vector3D Normalized()
        {
            var copy = new Vector3D(X, Y, Z);
            copy.Normalize();
            return copy;
        }

        public static Vector3D operator *(double factor, Vector3D v) => new Vector3D(v.X * factor, v.Y * factor, v.Z * factor);

        public static Point3D operator +(Vector3D v, Point3D p) => new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        public static bool operator ==(Vector3D a, Vector3D b) => ReferenceEquals(a, b) || (a is not null && a.Equals(b));

        public static bool operator !=(Vector3D a, Vector3D b) => !(a == b);

        public bool Equals(Vector3D other) => other is not null && X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => Equals(obj as Vector3D);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => $"{X}, {Y}, {Z}";
    }
}
