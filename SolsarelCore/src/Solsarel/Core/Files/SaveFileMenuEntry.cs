/*
 * Turns a menu click into a save command aimed at the workspace's active document at the moment of
 * the click.
 */
using System;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Core.Workspace;

namespace Solsarel.Core.Files
{
    /// <summary>
    /// Menu command that saves the workspace's active document.
    /// </summary>
    public class SaveFileMenuEntry<T> : MenuCommandBase<SaveFileCommand<T>>
    {
        private readonly IWorkspace<T> workspace_;

        public SaveFileMenuEntry(ICommandHandler<SaveFileCommand<T>> commandHandler, IWorkspace<T> workspace)
            : base(commandHandler)
        {
            workspace_ = workspace ?? throw new ArgumentNullException(nameof(workspace));
            IconKey = "ContentSave";
        }

        public override void Execute()
        {
            // When there is no active document, null is passed. The handler then falls back to the
            // workspace's active document, finds it null as well, and saves nothing.
            CommandHandler.Execute(new SaveFileCommand<T>(workspace_.ActiveDocument));
        }
    }
}
