/*
 * Hosts the MDI workspace by passing sub-view-models from its view model into the child views
 * declared in XAML: the MDI input and history panels, and the current-commands, tool-status and
 * machine-controls hosts. All five one-way bindings are created when the view activates and are
 * disposed together when it deactivates.
 */
using Solsarel.Cnc.Workspaces;
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Mint.Workspaces.Mdi {
    /// <summary>
    /// Interaction logic for MdiWorkspaceView.xaml
    /// </summary>
    public partial class MdiWorkspaceView : MdiWorkspaceViewBase {
        public MdiWorkspaceView() {
            InitializeComponent();

            // Register disposable bindings so that we may dispose pending requests appropriately when our view is
            // deactivated.
            this.WhenActivated(disposables => {
                // The view model reads MdiControlVm through MachineControlsVm, so the MDI panel
                // here and the machine-controls host below show the same control view model.
                this.OneWayBind(ViewModel,
                    vm => vm.MdiControlVm,
                    view => view.mdiControlView.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel,
                    vm => vm.MdiHistoryVm,
                    view => view.mdiHistoryView.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.MachineControlsVm.CurrentCommandsVm,
                    view => view.hostCC.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.MachineControlsVm.ToolStatusVm,
                    view => view.hostToolStatus.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.MachineControlsVm,
                    view => view.hostMachControls.ViewModel)
                    .DisposeWith(disposables);
            });

        }
    }
}
