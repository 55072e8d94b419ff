// Stand-in for the devDept library's transformation (devDept.Geometry.Transformation): a 4x4
// matrix applied to points (with translation) and vectors (without).
using System;

namespace devDept.Geometry
{
    public class Transformation
    {
        internal readonly double[,] Matrix = new double[4, 4];

        /// <summary>A uniform scaling about the origin; 1 is the identity.</summary>
        public Transformation(double scaleFactor)
        {
            Matrix[0, 0] = Matrix[1, 1] = Matrix[2, 2] = scaleFactor;
            Matrix[3, 3] = 1;
        }

        /// <summary>A transformation from a 4x4 matrix (row-major, translation in the last column).</summary>
        public Transformation(double[,] matrix)
        {
            if (matrix == null || matrix.GetLength(0) != 4 || matrix.GetLength(1) != 4)
                throw new ArgumentException("A 4x4 matrix is needed.", nameof(matrix));
            Array.Copy(matrix, Matrix, 16);
        }

        public static Point3D operator *(Transformation t, Point3D p)
        {
            var m = t.Matrix;
            double x = m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3];
            double y = m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3];
            double z = m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3];
            double w = m[3, 0] * p.X + m[3, 1] * p.Y + m[3, 2] * p.Z + m[3, 3];
            return w == 1 || w == 0 ? new Point3D(x, y, z) : new Point3D(x / w, y / w, z / w);
        }

        public static Vector3D operator *(Transformation t, Vector3D v)
        {
            var m = t.Matrix;
            return new Vector3D(
                m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
                m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
                m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }

        /// <summary>The transformation applying b first, then a.</summary>
        public static Transformation operator *(Transformation a, Transformation b)
        {
            var product = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        product[i, j] += a.Matrix[i, k] * b.Matrix[k, j];
            return new Transformation(product);
        }
    }
}
