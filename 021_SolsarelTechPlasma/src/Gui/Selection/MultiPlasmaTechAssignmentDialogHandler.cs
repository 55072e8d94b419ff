/*
 * Handles a plasma-settings selection command. It preloads the manager's active tech and
 * consumable controllers with the command's defaults, then shows the injected selection view model
 * in an OK dialog. The handler keeps no state beyond its three required dependencies, so every
 * execution shows the same selection view model instance.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Gui;
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class MultiPlasmaTechAssignmentDialogHandler : ICommandHandler<GetPlasmaTechSelectionCommand>
    {
        private readonly IDialogService dialogService_;
        private readonly MultiplePlasmaTechRepositorySelectionVm selectionVm_;
        private readonly MultiplePlasmaTechRepositoryManager manager_;

        /// <summary>
        /// Reports the handler as permanently enabled, both as a one-value observable and as a
        /// plain flag.
        /// </summary>
        public IObservable<bool> EnabledObs { get { return Observable.Return(true); } }
        public bool Enabled { get { return true; } }

        public MultiPlasmaTechAssignmentDialogHandler(
            IDialogService dialogService, 
            MultiplePlasmaTechRepositorySelectionVm selectionVm,
            MultiplePlasmaTechRepositoryManager manager)
        {
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            selectionVm_ = selectionVm ?? throw new ArgumentNullException(nameof(selectionVm));
            manager_ = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        public void Execute(GetPlasmaTechSelectionCommand command)
        {
            // A null command or a null default list skips that preload. A null active controller
            // also skips it, through the null-conditional call.
            if(command?.DefaultState != null)            
                manager_.ActiveTechSelectionController?.SelectMany(command.DefaultState);

            if (command?.DefaultConsumables != null)
                manager_.ActiveConsumableController?.SelectMany(command.DefaultConsumables);

            // Shown whether or not any defaults were applied, with scrollbars turned off.
            dialogService_.ShowMessageDialog(new DialogDescriptorOkVmBox("Select Plasma Settings", selectionVm_, showScrollbars: false));
        }
    }
}
