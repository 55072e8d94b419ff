// Stand-in for the devDept library's weighted (homogeneous) point, the control point of NURBS data.
namespace devDept.Geometry
{
    public class Point4D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double W { get; set; }

        public Point4D(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }
}
