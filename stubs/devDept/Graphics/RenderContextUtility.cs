// Stand-in for the devDept library's rendering helpers (devDept.Graphics.RenderContextUtility).
namespace devDept.Graphics
{
    public static class RenderContextUtility
    {
        /// <summary>A WPF point as whole pixels, fractions dropped.</summary>
        public static System.Drawing.Point ConvertPoint(System.Windows.Point point) => new System.Drawing.Point((int)point.X, (int)point.Y);
    }
}
