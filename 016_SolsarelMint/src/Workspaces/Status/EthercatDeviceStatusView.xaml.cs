/*
 * Code-behind for one EtherCAT device entry. It binds the location, display name and status, and
 * shows an amplifier panel with its fault text only when the device has an amplifier.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status
{
    public partial class EthercatDeviceStatusView
    {

        public EthercatDeviceStatusView()
        {
            InitializeComponent();

            this.WhenActivated(
                disposables =>
                {
                    this.OneWayBind(ViewModel, vm => vm.Location, view => view.txtLocation.Text)
                        .DisposeWith(disposables);
                    // The name comes from the status object's DisplayName, not from a separate
                    // view model property.
                    this.OneWayBind(ViewModel, vm => vm.Status, view => view.txtName.Text, status => status.DisplayName)
                        .DisposeWith(disposables);
                    this.OneWayBind(ViewModel, vm => vm.Status, view => view.status.ViewModel)
                        .DisposeWith(disposables);

                    this.OneWayBind(ViewModel, vm => vm.Amplifier, view => view.amplifier.ViewModel)
                        .DisposeWith(disposables);

                    // A null Amplifier collapses the whole panel.
                    this.OneWayBind(ViewModel, vm => vm.Amplifier, view => view.amplifierPanel.Visibility, amp => amp == null ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);

                    // The property chain is re-evaluated when Amplifier itself is replaced, not
                    // only when FaultText changes. The same text is also copied into Tag below.
                    this.OneWayBind(ViewModel, vm => vm.Amplifier.FaultText, view => view.txtFault.Text).DisposeWith(disposables);
                    this.OneWayBind(ViewModel, vm => vm.Amplifier.FaultText, view => view.txtFault.Tag).DisposeWith(disposables);
                }
            );
        }
    }
}
