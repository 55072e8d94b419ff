/*
 * Menu entry that, when executed, sends a SelectWorkspaceCommand for its Workspace to the handler
 * given at construction, such as the workspace manager, to switch tabs.
 */
namespace Solsarel.Cnc.Workspaces
{
    using Solsarel.Core.Command;
    using Solsarel.Core.Gui;
    using Solsarel.Core.Menus;

    public class WorkspaceMenuEntry : MenuCommandBase<SelectWorkspaceCommand>
    {
        public WorkspaceMenuEntry(ICommandHandler<SelectWorkspaceCommand> commandHandler) : base(commandHandler)
        {
        }
        
        public VmBase Workspace { get; set; }

        public override void Execute()
        {
            // Workspace must be set first; a null Workspace makes the command's constructor throw.
            this.CommandHandler.Execute(new SelectWorkspaceCommand(this.Workspace));
        }
    }
}
