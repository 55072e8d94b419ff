/*
 * Builds the view model behind the MDI workspace. It takes the shared machine-controls view model
 * and exposes its MDI control, wraps the MDI command log in a new history view model, and offers
 * the optional common machine menu set. While the view model is active, picking an MDI command in
 * the history copies its text into the MDI input string.
 */
using System;
using System.Collections.Generic;

using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Solsarel.Cnc.Machine;
using System.Reactive.Subjects;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Mdi.Gui;
using Solsarel.Cnc.Workspaces;

namespace Solsarel.Mint.Workspaces.Mdi {
    public class MdiWorkspaceVm : VmBase, IHasMenuContributions {
        private readonly Core.Menus.MenuContributionSet? commonMachineMenuContributions_;

        /// <summary>
        /// Yields no sets when no common contributions were passed in, and otherwise exactly that
        /// one set.
        /// </summary>
        public IEnumerable<Core.Menus.MenuContributionSet> MenuContributionSets => commonMachineMenuContributions_ == null ? [] : [commonMachineMenuContributions_];
       public MdiControlVm MdiControlVm => MachineControlsVm.MdiControlVm;
        public Solsarel.Cnc.Machine.Notifications.Gui.MdiHistoryVm MdiHistoryVm { get; }
        public MachineControlsVm MachineControlsVm { get; }
        public MdiWorkspaceVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, ILoggingService<MachineMdiCommand> mdiHistory, MachineControlsVm machineControlsVm,
            Core.Menus.MenuContributionSet? commonMachineMenuContributions) : base(schedulerProvider, translator) {
            Title = "MDI";
            
            // Null is rejected here because every read of MdiControlVm goes through this property.
            this.MachineControlsVm = machineControlsVm ?? throw new ArgumentNullException(nameof(machineControlsVm));

            MdiHistoryVm = new Solsarel.Cnc.Machine.Notifications.Gui.MdiHistoryVm(schedulerProvider, translator, mdiHistory);

            commonMachineMenuContributions_ = commonMachineMenuContributions;

            this.WhenActivated(disposables => {
                // The write is marshalled to the dispatcher because it sets a property the MDI
                // input view is bound to.
                this.WhenAnyValue(x => x.MdiHistoryVm.SelectedEntry)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(selected => {
                        // A selection that is not an MdiCommandVm, including a cleared selection
                        // (null), leaves the input text unchanged.
                        if (selected is MdiCommandVm command) {
                            MdiControlVm.MdiCommandString = command.CommandText;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
