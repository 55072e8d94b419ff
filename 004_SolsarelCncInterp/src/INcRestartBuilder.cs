namespace Solsarel.Cnc.Interp
{
    using Solsarel.Cnc.Interp.Gui;

    /// <summary>
    /// Builds the text of a program that restarts the main program at a selected block or point,
    /// using the given interpreter to recover the machine state there.
    /// </summary>
    public interface INcRestartBuilder
    {
        NcInterpCode BuildRestartProgram(NcSelection restartSelection, NcProgram mainProgram, INcInterp interp, NcProgramRunType runType, out string[] restartImage);
    }
}
