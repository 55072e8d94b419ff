/*
 * Shows an AutoControlVm in WPF, copying its title into a group header and its item collection
 * into an items control while the view is active.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic.Gui.WPF
{
    public class AutoControlViewBase : ReactiveUserControl<AutoControlVm>
    {
        public AutoControlViewBase()
        {
        }
    }

    public partial class AutoControlView : AutoControlViewBase
    {
        public AutoControlView()
        {
            InitializeComponent();

            // The bindings live only while the view is active, and disposing them on deactivation
            // detaches the view from the view model.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpAuto.Header)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.AutoControlItems, view => view.itemsControls.ItemsSource)
                    .DisposeWith(disposables);
            });
        }
    }
}
