namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// The plane an arc is drawn in (G17, G18, G19). The rotary variants name the same planes
    /// while a rotary axis wraps the path.
    /// </summary>
    public enum NcInterpPlane
    {
        XY,
        ZX,
        YZ,
        XYRotary,
        ZXRotary,
        YZRotary,
    }
}
