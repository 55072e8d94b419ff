/*
 * Shows a machine override group. Its header comes from the view model's title, and it hosts three
 * child view models for rapid, feed and spindle overrides, each in its own host control.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Override.Gui.WPF;

public class MachineOverrideViewBase : ReactiveUserControl<MachineOverrideVm>
{
}

public partial class MachineOverrideView
{
    public MachineOverrideView()
    {
        this.InitializeComponent();
        // All four bindings are made on activation and released with the disposables when the view
        // deactivates.
        this.WhenActivated((CompositeDisposable disposables) =>
        {
            this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.grpOverride.Header).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.RapidOverrideVm, view => view.vmhostRapid.ViewModel).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.FeedOverrideVm, view => view.vmhostFeed.ViewModel).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.SpindleOverrideVm, view => view.vmhostSpindle.ViewModel).DisposeWith(disposables);
        });
    }
}
