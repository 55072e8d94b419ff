/*
 * Shows a view model describing remote services that failed to start, using one-way ReactiveUI
 * bindings for a message, the service list and the startup details. The bindings are created when
 * the view activates and are disposed when it deactivates.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Cnc.Machine.Launching.Gui.WPF
{
    /// <summary>
    /// Gives the partial class below a non-generic base, so XAML can name it as the root element's
    /// type.
    /// </summary>
    public class RemoteServiceStartupFailureViewBase : ReactiveUserControl<RemoteServiceStartupFailureVm>
    {
    }
    
    /// <summary>
    /// Interaction logic for RemoteServiceStartupFailureView.xaml
    /// </summary>
    public partial class RemoteServiceStartupFailureView : RemoteServiceStartupFailureViewBase
    {
        public RemoteServiceStartupFailureView()
        {
            InitializeComponent();
            
            // The named controls come from InitializeComponent above, and ViewModel is set by
            // activation time.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(
                        ViewModel,
                        vm => vm.Message,
                        view => view.txtMessage.Text)
                    .DisposeWith(disposables);

                // The services are only listed, and no selection flows back to the view model.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.Services,
                        view => view.itemsServices.ItemsSource)
                    .DisposeWith(disposables);
                
                this.OneWayBind(
                        ViewModel,
                        vm => vm.StartupDetails,
                        view => view.txtDetails.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
