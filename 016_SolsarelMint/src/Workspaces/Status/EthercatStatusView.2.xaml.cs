/*
 * Binds an EtherCAT status view model's status, expected and actual texts to the view, and sets
 * the card's Tag from the model's fault and ready flags.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Solsarel.Cnc.Machine.Io;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status;

public partial class EthercatStatusView : EthercatStatusViewBase
{
    public EthercatStatusView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.Status, view => view.txtStatus.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Expected, view => view.txtExpected.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Actual, view => view.txtActual.Text).DisposeWith(disposables);
            // The Tag is computed when the ViewModel instance changes, and null values are
            // skipped. Faulted takes precedence over Ready, and when neither flag is set the Tag
            // is "Attention".
            this.WhenAnyValue(v => v.ViewModel)
                .Where(status => status != null)
                .Select(status => status!.Faulted ? "Fault" : status.Ready ? "Ready" : "Attention")
                .BindTo(this, v => v.card.Tag)
                .DisposeWith(disposables);
        });
    }
}
