/*
 * Names the interpreter to synchronize; a null interpreter throws ArgumentNullException.
 */
namespace Solsarel.Cnc.Nc
{
    using Solsarel.Cnc.Interp;

    public class NcInterpSyncCommand
    {
        public NcInterpSyncCommand(INcInterp interp)
        {
            this.Interp = interp ?? throw new System.ArgumentNullException(nameof(interp));
        }

        public INcInterp Interp { get; }
    }
}
