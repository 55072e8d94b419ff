/*
 * Hosts the plasma workspace's child panels and binds each host control to the matching child view
 * model of PlasmaWorkspaceVm.
 */
using ReactiveUI;
using System.Reactive.Disposables;

namespace Solsarel.Mint.Workspaces.Plasma
{
    /// <summary>
    /// XAML cannot declare a generic base class, so this closes ReactiveUserControl over
    /// PlasmaWorkspaceVm for the partial view to inherit.
    /// </summary>
    public class PlasmaWorkspaceViewBase : ReactiveUserControl<PlasmaWorkspaceVm> 
    {}

    /// <summary>
    /// Interaction logic for PlasmaWorkspaceView.xaml
    /// </summary>
    public partial class PlasmaWorkspaceView : PlasmaWorkspaceViewBase
    {
        public PlasmaWorkspaceView()
        {
            InitializeComponent();

            // The bindings exist only while the view is active and are disposed when it
            // deactivates.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.MachineControlsVm, view => view.hostMachControls.ViewModel).DisposeWith(disposables);
                // A nested path follows both the parent and the child property, so the host is
                // reassigned when a change is reported on either segment.
                this.OneWayBind(ViewModel, vm => vm.MachineControlsVm.ToolStatusVm, view => view.hostToolStatus.ViewModel).DisposeWith(disposables);
                
                this.OneWayBind(ViewModel, vm => vm.NcDisplayVm, view => view.hostNc.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NcDisplayVm.NcStatisticsVm, view => view.hostNcStats.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.PlasmaTechVm, view => view.hostPlasmaCons.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.PlasmaThcVm, view => view.hostPlasmaThc.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PlasmaTorchVm, view => view.hostPlasmaTorch.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.MachineControlsVm.CurrentCommandsVm, view => view.hostCc.ViewModel).DisposeWith(disposables);
            });
        }
    }
}
