namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// The O-word keywords for subroutines, loops and conditions; None means the block has no O
    /// word.
    /// </summary>
    public enum NcInterpOCode
    {
        None = 0,
        Sub,
        EndSub,
        Call,
        Return,
        Do,
        While,
        EndWhile,
        Break,
        Continue,
        If,
        ElseIf,
        Else,
        EndIf,
        Repeat,
        EndRepeat,
    }
}
