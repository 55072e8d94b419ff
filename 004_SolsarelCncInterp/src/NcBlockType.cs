namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// What a line of a program holds: nothing, only a comment, or a command.
    /// </summary>
    public enum NcBlockType
    {
        Empty,
        Comment,
        Command,
    }
}
