/*
 * Carries a view model in a message object; the constructor throws ArgumentNullException when
 * given null.
 */
namespace Solsarel.Cnc.Gui.Workspaces
{
    using Solsarel.Core.Gui;
    using System;

    public class AssignPrimaryViewModelCommand
    {
        public VmBase ViewModel { get; }

        public AssignPrimaryViewModelCommand(VmBase vm)
        {
            this.ViewModel = vm ?? throw new ArgumentNullException(nameof(vm));
        }
    }
}
