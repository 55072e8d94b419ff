// Stand-in for the devDept library's parameter interval (devDept.Geometry.Interval): from T0 to T1,
// which may run downwards (a clockwise arc's angles).
namespace devDept.Geometry
{
    public class Interval
    {
        internal double T0 { get; }
        internal double T1 { get; }

        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }
    }
}
