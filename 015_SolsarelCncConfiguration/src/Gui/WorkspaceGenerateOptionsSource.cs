/*
 * Supplies the generate options of whichever main configuration is currently active. A null
 * anywhere along that path falls back to default options.
 */
using System;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class WorkspaceGenerateOptionsSource : IGenerateOptionsSource
    {
        public WorkspaceGenerateOptionsSource(Func<MultiMachineMainConfigWorkspaceVm> workspaceVmGetter)
        {
            // A getter is stored rather than a workspace, so each call sees the current workspace.
            workspaceVmGetter_ = workspaceVmGetter ?? throw new ArgumentNullException(nameof(workspaceVmGetter));
        }

        public GenerateOptions GetCurrent()
        {
            // The null-conditional chain yields null when there is no workspace, no active
            // document, no config view model or no options view model.
            var options = workspaceVmGetter_.Invoke()?.ActiveDocumentVm?.MachineConfigVm?.GenerateOptionsVm;
            if (options == null)
            {
                // A new default instance is returned each time, never null.
                return new GenerateOptions();
            }

            return options.BuildCurrent();
        }

        readonly Func<MultiMachineMainConfigWorkspaceVm> workspaceVmGetter_;
    }
}
