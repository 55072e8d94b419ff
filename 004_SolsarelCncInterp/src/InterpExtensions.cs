/*
 * Unpacks a unitized position into nine separate doubles read straight from its Position, so
 * callers can work with plain axis values.
 */
namespace Solsarel.Cnc.Interp
{
    using Solsarel.Core.Numeric;
    using Solsarel.Core.Units;

    public static class InterpExtensions
    {
        /// <summary>
        /// Outputs come in X, Y, Z, A, B, C, U, V, W order. Values are copied as stored, with no
        /// unit conversion, and a null position throws on the first read.
        /// </summary>
        public static void GetComponents(this UnitizedPosition off, out double x, out double y, out double z, out double a, out double b, out double c, out double u, out double v, out double w)
        {
            x = off.Position.X;
            y = off.Position.Y;
            z = off.Position.Z;
            a = off.Position.A;
            b = off.Position.B;
            c = off.Position.C;
            u = off.Position.U;
            v = off.Position.V;
            w = off.Position.W;
        }
    }
}
