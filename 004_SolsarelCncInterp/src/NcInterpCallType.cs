namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// How a block calls other code: not at all, or an O-word subroutine call.
    /// </summary>
    public enum NcInterpCallType
    {
        None,
        Subroutine,
    }
}
