/*
 * WPF view for the plasma debug display. While the view is active it hosts the NC graphic view
 * model and the plasma THC debug view model in two child hosts, and both bindings are released
 * when it deactivates.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Cnc.Machine.Automatic.Gui;
using Solsarel.Core.Gui.Controls;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Workspaces;
using Solsarel.Cnc.Interp.Gui;

namespace Solsarel.Mint.Workspaces.Plasma
{
	/// <summary>
	/// Closes the generic ReactiveUserControl over the view model type, giving the view a
	/// non-generic base to derive from.
	/// </summary>
	public class PlasmaDebugMachineAwareNcDisplayViewBase : ReactiveUserControl<PlasmaDebugMachineAwareNcDisplayVm>
	{
	}


	public partial class PlasmaDebugMachineAwareNcDisplayView
	{

		public PlasmaDebugMachineAwareNcDisplayView ()
		{
			InitializeComponent ();

			this.WhenActivated (
				disposables =>
				{
					this.OneWayBind (ViewModel, vm => vm.NcGraphicDisplayVm, view => view.hostNcGraph.ViewModel).DisposeWith (disposables);

					this.OneWayBind (ViewModel, vm => vm.PlasmaDebugVm, view => view.hostCode.ViewModel).DisposeWith (disposables);
				}
			);
		}
	}
}
