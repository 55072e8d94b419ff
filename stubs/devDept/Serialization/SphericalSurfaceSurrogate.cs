// Stand-in for the devDept library's sphere surrogate (devDept.Serialization). Versions from 10 on
// carry the primitive; older ones carried its NURBS data, generatrix, radius and seam plane apart,
// which part 001's SphericalSurface rebuilds the primitive from.
using devDept.Geometry;
using devDept.Geometry.Entities;
using devDept.Velsadex.Entities;

namespace devDept.Serialization
{
    public class SphericalSurfaceSurrogate : EntitySurrogate
    {
        public GSphericalSurface Primitive;

        // The separate fields of surrogates below version 10.
        public int p;
        public double[] U;
        public int DegreeV;
        public double[] KnotVectorV;
        public Point4D[][] ControlPoints;
        public Entity Generatrix;
        public double Radius;
        public Plane SeamPlane;

        public SphericalSurfaceSurrogate() { }

        /// <summary>The surrogate of a sphere entity (a revolved surface with a sphere primitive).</summary>
        public SphericalSurfaceSurrogate(RevolvedSurface surface)
        {
            Primitive = (GSphericalSurface)surface.Primitive;
        }
    }
}
