/*
 * Shows a CurrentCommandsVm in a view that, while active, fills a list with the digital readouts
 * and shows the active G-codes and M-codes as text. All three bindings flow one way, from the view
 * model to the view.
 */
using ReactiveUI;
using System.Reactive.Disposables;

namespace Solsarel.Cnc.Machine.Pose.Gui.WPF
{
    public class TransparentCurrentCommandsViewBase : ReactiveUserControl<CurrentCommandsVm>
    {
    }

    public partial class TransparentCurrentCommandsView
    {
        public TransparentCurrentCommandsView()
        {
            InitializeComponent();
            
            // The bindings belong to this activation's disposables, so they are released on
            // deactivation and reactivating the view does not stack duplicates.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.DigitalReadouts, view => view.itemsDro.ItemsSource)
                    .DisposeWith(disposables);
                
                // G-code
                this.OneWayBind(ViewModel, vm => vm.ActiveGCodes, view => view.txtGCodes.Text)
                    .DisposeWith(disposables);
                
                // M-code
                this.OneWayBind(ViewModel, vm => vm.ActiveMCodes, view => view.txtMCodes.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
