// Stand-in for the devDept library's translation (devDept.Geometry.Translation).
namespace devDept.Geometry
{
    public class Translation : Transformation
    {
        public Translation(double dx, double dy, double dz) : base(1.0)
        {
            Matrix[0, 3] = dx;
            Matrix[1, 3] = dy;
            Matrix[2, 3] = dz;
        }
    }
}
