namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    /// <summary>
    /// Restart from a chosen point or from the start of a block.
    /// </summary>
    public enum NcRestartType
    {
        Point,
        Block
    }
}
