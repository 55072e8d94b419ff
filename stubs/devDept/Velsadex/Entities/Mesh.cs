// Stand-in for the devDept library's triangle mesh (devDept.Velsadex.Entities.Mesh): its vertices
// and triangles, and the sphere and cylinder the tool-path viewer builds a probe stylus from.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class Mesh : Entity
    {
        internal TriangleSet Triangles { get; }

        internal Mesh(TriangleSet triangles)
        {
            Triangles = triangles;
        }

        /// <summary>A sphere about the origin, of slices around Z and stacks from pole to pole.</summary>
        public static Mesh CreateSphere(double radius, int slices, int stacks)
        {
            var set = new TriangleSet();
            int south = set.Add(new Point3D(0, 0, -radius));
            int north = set.Add(new Point3D(0, 0, radius));
            var rings = new int[stacks - 1, slices];
            for (int s = 1; s < stacks; s++)
            {
                double phi = -Math.PI / 2 + Math.PI * s / stacks;
                for (int i = 0; i < slices; i++)
                {
                    double theta = 2 * Math.PI * i / slices;
                    rings[s - 1, i] = set.Add(new Point3D(radius * Math.Cos(phi) * Math.Cos(theta), radius * Math.Cos(phi) * Math.Sin(theta), radius * Math.Sin(phi)));
                }
            }
            for (int i = 0; i < slices; i++)
            {
                int j = (i + 1) % slices;
                set.AddTriangle(south, rings[0, j], rings[0, i]);
                for (int s = 0; s + 1 < stacks - 1; s++)
                {
                    set.AddTriangle(rings[s, i], rings[s, j], rings[s + 1, j]);
                    set.AddTriangle(rings[s, i], rings[s + 1, j], rings[s + 1, i]);
                }
                set.AddTriangle(north, rings[stacks - 2, i], rings[stacks - 2, j]);
            }
            return new Mesh(set);
        }

        /// <summary>A closed cylinder of the given radius along the axis from start to end.</summary>
        public static Mesh CreateCylinder(double radius, Point3D start, Point3D end, int slices)
        {
            var axis = (end - start).AsVector;
            var frame = new Plane(start, axis);
            var set = new TriangleSet();
            int bottomCenter = set.Add(new Point3D(start.X, start.Y, start.Z));
            int topCenter = set.Add(new Point3D(end.X, end.Y, end.Z));
            var bottom = new int[slices];
            var top = new int[slices];
            for (int i = 0; i < slices; i++)
            {
                double theta = 2 * Math.PI * i / slices;
                Point3D p = frame.PointAt(radius * Math.Cos(theta), radius * Math.Sin(theta));
                bottom[i] = set.Add(p);
                top[i] = set.Add(p.Offset(axis, 1));
            }
            for (int i = 0; i < slices; i++)
            {
                int j = (i + 1) % slices;
                set.AddTriangle(bottomCenter, bottom[j], bottom[i]);
                set.AddTriangle(bottom[i], bottom[j], top[j]);
                set.AddTriangle(bottom[i], top[j], top[i]);
                set.AddTriangle(topCenter, top[i], top[j]);
            }
            return new Mesh(set);
        }

        internal override IEnumerable<Point3D> GetVertices() => Triangles.Vertices;

        public override void TransformBy(Transformation transformation)
        {
            Triangles.TransformBy(transformation);
            RegenMode = regenType.RegenAndCompile;
        }
    }
}
