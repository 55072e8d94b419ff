namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Whether a program is the main program or a restart program built from it, restarting at
    /// the start of a block or at a point of it.
    /// </summary>
    public enum NcProgramRunType
    {
        Main,
        SingleBlockRestart,
        RestartAxis,
    }
}
