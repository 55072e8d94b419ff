/*
 * Shows one readout row as three text fields (axis name, position and units), bound one way from
 * DigitalReadoutRowVm while the view is active.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Pose.Gui.WPF;

public class DigitalReadoutRowViewBase : ReactiveUserControl<DigitalReadoutRowVm>
{
}

public partial class DigitalReadoutRowView
{
    public DigitalReadoutRowView()
    {
        this.InitializeComponent();
        this.WhenActivated((CompositeDisposable disposables) =>
        {
            this.OneWayBind(this.ViewModel, vm => vm.AxisName, view => view.txtAxisName.Text).DisposeWith(disposables);
            // No converter or format is given here, so the position appears however the view model
            // provides it.
            this.OneWayBind(this.ViewModel, vm => vm.AxisPosition, view => view.txtAxisPosition.Text).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.Units, view => view.txtUnits.Text).DisposeWith(disposables);
        });
    }
}
