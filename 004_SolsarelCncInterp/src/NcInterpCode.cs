namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Result of an interpreter request. None means nothing was interpreted (no program loaded);
    /// Complete means a partial run reached the line or motion it was asked for.
    /// </summary>
    public enum NcInterpCode
    {
        None,
        Ok,
        Complete,
        EndOfProgram,
        Error,
        Cancelled,
    }
}
