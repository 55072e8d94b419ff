namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Turning direction of an arc seen from the positive side of its plane (G2, G3).
    /// </summary>
    public enum NcArcDirection
    {
        Clockwise,
        CounterClockwise,
    }
}
