// Stand-in for the devDept library's boundary-representation solid (devDept.Velsadex.Entities.Brep),
// kept as the triangles of its faces.
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class Brep : Entity
    {
        internal TriangleSet Faces { get; }

        internal Brep(TriangleSet faces)
        {
            Faces = faces;
        }

        /// <summary>
        /// Cuts the solid by a plane, keeping the part on the normal's side, or the part behind the
        /// plane when flipped.
        /// </summary>
        public void CutBy(Plane plane, bool flip)
        {
            if (Faces.CutBy(plane, !flip))
                RegenMode = regenType.RegenAndCompile;
        }

        internal override IEnumerable<Point3D> GetVertices() => Faces.Vertices;

        public override void TransformBy(Transformation transformation)
        {
            Faces.TransformBy(transformation);
            RegenMode = regenType.RegenAndCompile;
        }
    }
}
