/*
 * Shows an amplifier's axis and fault text, and derives a badge Tag from the fault text. It also
 * hands its own view model to the nested details control, so both controls show the same instance.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status;

public class AmplifierStatusViewBase : ReactiveUserControl<AmplifierStatusVm>
{
}

public partial class AmplifierStatusView : AmplifierStatusViewBase
{
    public AmplifierStatusView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.Axis, view => view.txtAxis.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.FaultText, view => view.txtFault.Text).DisposeWith(disposables);
            // Only the exact text "OK" maps to "Ready". Any other fault text is used unchanged as
            // the Tag.
            this.OneWayBind(ViewModel, vm => vm.FaultText, view => view.faultBadge.Tag, text => text == "OK" ? "Ready" : text)
                .DisposeWith(disposables);
            // Passes each new ViewModel on to the details control.
            this.WhenAnyValue(v => v.ViewModel)
                .BindTo(this, v => v.details.ViewModel)
                .DisposeWith(disposables);
        });
    }
}
