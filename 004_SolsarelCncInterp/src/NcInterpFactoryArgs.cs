/*
 * Holds no data; Rs274InterpFactory.Create takes it but never reads it.
 */
namespace Solsarel.Cnc.Interp
{
    public class NcInterpFactoryArgs
    {
        public NcInterpFactoryArgs()
        {
        }
    }
}
