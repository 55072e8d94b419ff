/*
 * Declares an empty class with no members or behavior.
 */
namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    public class GenerateNcProgramRestartCommand
    {
    }
}
