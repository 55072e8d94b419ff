/*
 * Menu entry titled "Import Ngc" that, when run, sends its handler an NgcOpenFileCommand.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Menus;

namespace Solsarel.Cnc.Interp.Gui
{
    public class ImportNgcMenuEntry : MenuCommandBase<NgcOpenFileCommand>
    {
        public ImportNgcMenuEntry(ICommandHandler<NgcOpenFileCommand> commandHandler)
            : base(commandHandler)
        {
            this.Title = "Import Ngc";
            this.IconKey = "File";
        }

        public override void Execute()
        {
            // Every argument is null or false, so nothing from the menu is passed along.
            CommandHandler.Execute(new NgcOpenFileCommand(null, false, null, null));
        }
    }
}
