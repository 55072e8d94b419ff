/*
 * Fills the current-commands group. The header comes from the title, the digital readouts become
 * the item source of a list control, and the active M codes and G codes each show as text.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Pose.Gui.WPF;

public class CurrentCommandsViewBase : ReactiveUserControl<CurrentCommandsVm>
{
}

public partial class CurrentCommandsView
{
    public CurrentCommandsView()
    {
        this.InitializeComponent();
        // Bindings exist only while the view is active and are released with the disposables.
        this.WhenActivated((CompositeDisposable disposables) =>
        {
            this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.grpCurrentCommands.Header).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.DigitalReadouts, view => view.itemsDro.ItemsSource).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.ActiveMCodes, view => view.txtMCodes.Text).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.ActiveGCodes, view => view.txtGCodes.Text).DisposeWith(disposables);
        });
    }
}
