/*
 * Menu command that, when run, sends a new GenerateMachineConfigFilesCommand to the injected
 * handler and shows the FileExport icon.
 */
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Cnc.Configuration.Commands;

namespace Solsarel.Cnc.Configuration
{
    public class GenerateMachineMainConfigMenuEntry : MenuCommandBase<GenerateMachineConfigFilesCommand>
    {
        public override void Execute()
        {
            CommandHandler.Execute(new GenerateMachineConfigFilesCommand());
        }

        public GenerateMachineMainConfigMenuEntry(ICommandHandler<GenerateMachineConfigFilesCommand> commandHandler) : base(commandHandler)
        {
            IconKey = "FileExport";
        }
    }
}
