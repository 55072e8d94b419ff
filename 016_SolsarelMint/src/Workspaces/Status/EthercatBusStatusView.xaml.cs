/*
 * Code-behind for the EtherCAT bus status view. While active it shows the bus status in a child
 * host and lists the devices collection, and it disposes both bindings on deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using Solsarel.Core.Gui;

using ReactiveUI;
using Solsarel.Cnc.Workspaces;
using Solsarel.Cnc.Machine.Io;

namespace Solsarel.Mint.Workspaces.Status
{
	public partial class EthercatBusStatusView
	{

		public EthercatBusStatusView()
		{
			InitializeComponent();

			this.WhenActivated(
				disposables =>
				{
					this.OneWayBind(ViewModel, vm => vm.Status, view => view.status.ViewModel)
						.DisposeWith(disposables);

					this.OneWayBind(ViewModel, vm => vm.Devices, view => view.devices.ItemsSource)
						.DisposeWith(disposables);
				}
			);
		}
	}
}
