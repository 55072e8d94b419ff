// Stand-in helper of the devDept library: the axis-aligned box of a set of points.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    internal static class BoundingBox
    {
        /// <summary>The box of the points; min and max are null when there are none.</summary>
        public static void Of(IEnumerable<Point3D> points, out Point3D min, out Point3D max)
        {
            min = null;
            max = null;
            foreach (Point3D p in points)
            {
                if (min == null)
                {
                    min = new Point3D(p.X, p.Y, p.Z);
                    max = new Point3D(p.X, p.Y, p.Z);
                    continue;
                }
                min.X = Math.Min(min.X, p.X);
                min.Y = Math.Min(min.Y, p.Y);
                min.Z = Math.Min(min.Z, p.Z);
                max.X = Math.Max(max.X, p.X);
                max.Y = Math.Max(max.Y, p.Y);
                max.Z = Math.Max(max.Z, p.Z);
            }
        }

        public static IEnumerable<Point3D> Corners(Point3D min, Point3D max)
        {
            for (int i = 0; i < 8; i++)
                yield return new Point3D((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
        }

        public static Point3D Center(Point3D min, Point3D max) =>
            new Point3D((min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2);
    }
}
