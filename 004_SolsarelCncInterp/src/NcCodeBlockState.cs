namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// How far the interpreter got with a block: not reached, executed, or stopped on an error.
    /// </summary>
    public enum NcCodeBlockState
    {
        None,
        Executed,
        Error,
    }
}
