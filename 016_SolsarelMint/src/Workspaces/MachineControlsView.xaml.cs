/*
 * Binds MachineOverrideVm into hostOverride when the view activates and disposes the binding on
 * deactivation. MachineControlsViewBase types the view to MachineControlsVm.
 */
using Solsarel.Core.Gui.Controls.WPF;
using ReactiveUI;
using System.Reactive.Disposables;

namespace Solsarel.Mint.Workspaces
{
    public class MachineControlsViewBase : ReactiveUI.ReactiveUserControl<MachineControlsVm>
    {
    }

    /// <summary>
    /// Interaction logic for MachineControlsView.xaml
    /// </summary>
    public partial class MachineControlsView : MachineControlsViewBase
    {
        public MachineControlsView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.MachineOverrideVm, view => view.hostOverride.ViewModel).DisposeWith(disposables);
            });
        }
    }
}
