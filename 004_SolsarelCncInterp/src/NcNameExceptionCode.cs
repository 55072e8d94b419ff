namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Why a program file name was refused: characters not allowed, or the name of a system NC
    /// file.
    /// </summary>
    public enum NcNameExceptionCode
    {
        BadName,
        NcNameConflict,
    }
}
