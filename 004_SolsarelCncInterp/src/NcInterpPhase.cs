namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Interpreter phases recorded on a block, so a phase that must happen once per block is not
    /// repeated when a loop runs the block again.
    /// </summary>
    [System.Flags]
    public enum NcInterpPhase
    {
        None = 0,
        Read = 1,
        Execute = 2,
    }
}
