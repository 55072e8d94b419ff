/*
 * Declares a command class that holds no data and whose constructor does nothing.
 */
namespace Solsarel.Cnc.Configuration.Commands
{
    public class GenerateMachineConfigFilesCommand
    {
        public GenerateMachineConfigFilesCommand()
        {
        }
    }
}
