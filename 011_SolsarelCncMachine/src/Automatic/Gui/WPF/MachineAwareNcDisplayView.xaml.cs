/*
 * Shows a MachineAwareNcDisplayVm by handing its nested graphic view model to a hosted view and
 * its title to a group header. The bindings are created on each activation and disposed on
 * deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic.Gui.WPF
{
    public class MachineAwareNcDisplayViewBase : ReactiveUserControl<MachineAwareNcDisplayVm>
    {
        public MachineAwareNcDisplayViewBase()
        {
        }
    }

    public partial class MachineAwareNcDisplayView : MachineAwareNcDisplayViewBase
    {
        public MachineAwareNcDisplayView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Assigns the nested view model to the hosted view's ViewModel, so replacing
                // NcGraphicDisplayVm on the parent updates hostNcGraph.ViewModel.
                this.OneWayBind(ViewModel, vm => vm.NcGraphicDisplayVm, view => view.hostNcGraph.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpNc.Header)
                    .DisposeWith(disposables);
            });
        }
    }
}
