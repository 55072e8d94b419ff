// Stand-in helper of the devDept library: the triangles of a mesh or solid, with the plain operations
// callers rely on (transforming, bounding, cutting by a plane).
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    internal sealed class TriangleSet
    {
        public List<Point3D> Vertices { get; } = new List<Point3D>();
        public List<int[]> Triangles { get; } = new List<int[]>();

        public int Add(Point3D p)
        {
            Vertices.Add(p);
            return Vertices.Count - 1;
        }

        public void AddTriangle(int a, int b, int c) => Triangles.Add(new[] { a, b, c });

        public void TransformBy(Transformation transformation)
        {
            for (int i = 0; i < Vertices.Count; i++)
                Vertices[i] = transformation * Vertices[i];
        }

        /// <summary>
        /// Keeps the part on one side of the plane: triangles crossing it are clipped, those wholly on
        /// the other side dropped. The cut face is left open. Returns whether anything was removed.
        /// </summary>
        public bool CutBy(Plane plane, bool keepPositiveSide)
        {
            double sign = keepPositiveSide ? 1 : -1;
            var kept = new List<int[]>();
            bool removed = false;
            foreach (int[] triangle in Triangles)
            {
                // Sutherland-Hodgman clipping of the triangle against the kept half-space.
                var input = triangle.Select(i => Vertices[i]).ToList();
                var output = new List<Point3D>();
                for (int k = 0; k < input.Count; k++)
                {
                    Point3D a = input[k], b = input[(k + 1) % input.Count];
                    double da = sign * plane.DistanceTo(a), db = sign * plane.DistanceTo(b);
                    if (da >= 0)
                        output.Add(a);
                    if ((da >= 0) != (db >= 0))
                        output.Add(a.Offset((b - a).AsVector, da / (da - db)));
                }
                if (output.Count == 3 && triangle.All(i => sign * plane.DistanceTo(Vertices[i]) >= 0))
                {
                    kept.Add(triangle);
                    continue;
                }
                removed = true;
                if (output.Count < 3)
                    continue;
                int first = Add(output[0]);
                for (int k = 1; k + 1 < output.Count; k++)
                    kept.Add(new[] { first, Add(output[k]), Add(output[k + 1]) });
            }
            Triangles.Clear();
            Triangles.AddRange(kept);
            // Vertices of dropped triangles no longer bound the solid.
            var used = new HashSet<int>(kept.SelectMany(t => t));
            var remap = new Dictionary<int, int>();
            var vertices = new List<Point3D>();
            foreach (int i in used.OrderBy(i => i))
            {
                remap[i] = vertices.Count;
                vertices.Add(Vertices[i]);
            }
            Vertices.Clear();
            Vertices.AddRange(vertices);
            foreach (int[] t in Triangles)
                for (int k = 0; k < 3; k++)
                    t[k] = remap[t[k]];
            return removed;
        }
    }
}
