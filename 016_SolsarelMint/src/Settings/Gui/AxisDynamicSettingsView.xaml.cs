/*
 * Code-behind that binds the view model's per-axis config collection to the lstAxes list while the
 * view is active, and drops that binding on deactivation.
 */
namespace Solsarel.Mint.Settings.Gui;

using System.Reactive.Disposables;
using Solsarel.Cnc.Machine.Axis.Gui;
using ReactiveUI;

public class AxisDynamicSettingsViewBase : ReactiveUserControl<AxisDynamicSettingsVm>
{
}

public partial class AxisDynamicSettingsView
{
    public AxisDynamicSettingsView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.AxisVms, v => v.lstAxes.ItemsSource).DisposeWith(disposables);
        });
    }
}
