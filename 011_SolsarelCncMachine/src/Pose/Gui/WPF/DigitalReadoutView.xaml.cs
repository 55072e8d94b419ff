/*
 * Shows a titled list of axis readouts. The title goes to a text block, and the view model's axis
 * rows become the item source of a list control.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Pose.Gui.WPF;

public class DigitalReadoutViewBase : ReactiveUserControl<DigitalReadoutVm>
{
}

public partial class DigitalReadoutView
{
    public DigitalReadoutView()
    {
        this.InitializeComponent();
        this.WhenActivated((CompositeDisposable disposables) =>
        {
            this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.txtTitle.Text).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.AxisRows, view => view.itemsAxes.ItemsSource).DisposeWith(disposables);
        });
    }
}
