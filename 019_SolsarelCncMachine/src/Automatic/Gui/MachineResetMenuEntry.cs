/*
 * Menu entry "Reset Control" that sends a new MachineResetCommand to the injected handler when it
 * is chosen.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Menus;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    public class MachineResetMenuEntry : MenuCommandBase<MachineResetCommand>
    {
        public MachineResetMenuEntry(ICommandHandler<MachineResetCommand> commandHandler)
            : base(commandHandler)
        {
            Title = "Reset Control";
            Tooltip = "Forces control to reset all enables";
            IconKey = "LockReset";
        }

        /// <summary>
        /// Each click sends a fresh command with no arguments.
        /// </summary>
        public override void Execute()
        {
            CommandHandler.Execute(new MachineResetCommand());
        }
    }
}
