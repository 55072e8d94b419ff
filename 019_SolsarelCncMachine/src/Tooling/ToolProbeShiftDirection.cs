namespace Solsarel.Cnc.Machine.Tooling
{
    /// <summary>
    /// The magnitude gives the axis, 1 for X and 2 for Y, and the sign gives the direction.
    /// </summary>
    public enum ToolProbeShiftDirection
    {
        None = 0,

        PositiveX = 1,
        NegativeX = -1,

        PositiveY = 2,
        NegativeY = -2
    }
}
