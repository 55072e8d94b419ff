/*
 * Carries an NcProgram as a command value; the program is not checked for null.
 */
namespace Solsarel.Cnc.Interp.Gui
{
    public class DoPostNgcLoadedCommand
    {
        public NcProgram LoadedProgram { get; }

        public DoPostNgcLoadedCommand(NcProgram program)
        {
            this.LoadedProgram = program;
        }
    }
}
