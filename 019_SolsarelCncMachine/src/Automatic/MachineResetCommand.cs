/*
 * Declares MachineResetCommand, a class with no members or behavior.
 */
namespace Solsarel.Cnc.Machine.Automatic
{
    public class MachineResetCommand
    {
    }
}
