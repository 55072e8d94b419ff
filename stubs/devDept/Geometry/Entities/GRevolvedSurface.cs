// Stand-in for the devDept library's geometric surface primitives (devDept.Geometry.Entities): the
// NURBS data of a revolved surface and a sphere's radius and seam plane, kept as given.
using System;

namespace devDept.Geometry.Entities
{
    /// <summary>A curve primitive, such as the generatrix a surface is revolved from.</summary>
    public interface IGCurve
    {
    }

    [Serializable]
    public class GRevolvedSurface
    {
        public int DegreeU { get; }
        public double[] KnotVectorU { get; }
        public int DegreeV { get; }
        public double[] KnotVectorV { get; }
        public Point4D[,] ControlPoints { get; }
        public IGCurve Generatrix { get; }

        public GRevolvedSurface(int degreeU, double[] knotVectorU, int degreeV, double[] knotVectorV, Point4D[,] controlPoints, IGCurve generatrix)
        {
            DegreeU = degreeU;
            KnotVectorU = knotVectorU;
            DegreeV = degreeV;
            KnotVectorV = knotVectorV;
            ControlPoints = controlPoints;
            Generatrix = generatrix;
        }
    }

    [Serializable]
    public class GSphericalSurface : GRevolvedSurface
    {
        public double Radius { get; }
        public Plane SeamPlane { get; }

        public GSphericalSurface(int degreeU, double[] knotVectorU, int degreeV, double[] knotVectorV, Point4D[,] controlPoints, IGCurve generatrix, double radius, Plane seamPlane)
            : base(degreeU, knotVectorU, degreeV, knotVectorV, controlPoints, generatrix)
        {
            Radius = radius;
            SeamPlane = seamPlane;
        }
    }
}
