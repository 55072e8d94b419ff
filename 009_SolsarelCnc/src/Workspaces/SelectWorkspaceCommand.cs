/*
 * Request to activate the workspace tab showing a given view model; the constructor rejects a null
 * workspace.
 */
namespace Solsarel.Cnc.Workspaces
{
    using System;
    using Solsarel.Core.Gui;

    public class SelectWorkspaceCommand
    {
        public VmBase Workspace { get; }

        public SelectWorkspaceCommand(VmBase workspace)
        {
            this.Workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
        }
    }
}
