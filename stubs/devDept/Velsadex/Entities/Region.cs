// Stand-in for the devDept library's planar region (devDept.Velsadex.Entities.Region): an outer
// contour, and an inner one of the same point count when the region is a band, which extrudes into
// a closed triangulated solid.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class Region : Entity
    {
        internal Plane Plane { get; }
        internal IReadOnlyList<Point3D[]> Contours { get; }

        internal Region(Plane plane, IReadOnlyList<Point3D[]> contours)
        {
            Plane = plane;
            Contours = contours;
        }

        public Brep ExtrudeAsBrep(double dx, double dy, double dz)
        {
            var solid = new TriangleSet();
            var extrusion = new Vector3D(dx, dy, dz);
            int[][] bottom = Contours.Select(c => c.Select(p => solid.Add(p)).ToArray()).ToArray();
            int[][] top = Contours.Select(c => c.Select(p => solid.Add(p.Offset(extrusion, 1))).ToArray()).ToArray();

            // Side walls: a quad (two triangles) per contour edge.
            for (int c = 0; c < bottom.Length; c++)
            {
                int n = bottom[c].Length;
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    solid.AddTriangle(bottom[c][i], bottom[c][j], top[c][j]);
                    solid.AddTriangle(bottom[c][i], top[c][j], top[c][i]);
                }
            }
            AddCap(solid, bottom, true);
            AddCap(solid, top, false);
            return new Brep(solid);
        }

        private static void AddCap(TriangleSet solid, int[][] contours, bool reversed)
        {
            int[] outer = contours[0];
            int n = outer.Length;
            if (contours.Length == 1)
            {
                // A disc: a fan from the centroid.
                var points = outer.Select(i => solid.Vertices[i]).ToArray();
                int center = solid.Add(new Point3D(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z)));
                for (int i = 0; i < n; i++)
                    AddOriented(solid, center, outer[i], outer[(i + 1) % n], reversed);
                return;
            }
            // A band: the inner contour runs the other way round, so its point k faces outer point n-k.
            int[] inner = contours[1];
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                int innerI = inner[(n - i) % n];
                int innerJ = inner[(n - j) % n];
                AddOriented(solid, outer[i], outer[j], innerJ, reversed);
                AddOriented(solid, outer[i], innerJ, innerI, reversed);
            }
        }

        private static void AddOriented(TriangleSet solid, int a, int b, int c, bool reversed)
        {
            if (reversed)
                solid.AddTriangle(a, c, b);
            else
                solid.AddTriangle(a, b, c);
        }

        internal override IEnumerable<Point3D> GetVertices() => Contours.SelectMany(c => c);
    }
}
