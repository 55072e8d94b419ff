/*
 * Displays the figures of a MachineNcStatisticsVm: a group title plus current cycle time, last
 * cycle time and pierce count. Each figure is a title and value pair that comes from its own
 * nested view model. All bindings exist only while the view is active and are disposed on
 * deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic.Gui.WPF
{
    public partial class MachineNcStatisticsView : MachineNcStatisticsViewBase
    {
        public MachineNcStatisticsView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpStatistics.Header)
                    .DisposeWith(disposables);
                // Each path reaches through a nested view model, and ReactiveUI observes every
                // link, so either swapping CurrentCycleTimeVm or changing its Title updates the
                // text.
                this.OneWayBind(ViewModel, vm => vm.CurrentCycleTimeVm.Title, view => view.hdrCycleTime.Text)
                    .DisposeWith(disposables);
                // If Value is not already a string, ReactiveUI's binding converters turn it into
                // the Text string.
                this.OneWayBind(ViewModel, vm => vm.CurrentCycleTimeVm.Value, view => view.txtCycleTime.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LastCycleTimeVm.Title, view => view.hdrLastCycleTime.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LastCycleTimeVm.Value, view => view.txtLastCycleTime.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PierceCountVm.Title, view => view.hdrPierceCnt.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PierceCountVm.Value, view => view.txtPierceCnt.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
