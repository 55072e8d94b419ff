using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Plasma.Gui.WPF
{
	/// <summary>
	/// Non-generic base, so the XAML root can name it.
	/// </summary>
	public class PlasmaTorchControlViewBase :
		ReactiveUserControl<PlasmaTorchControlVm>
	{
	}

	/// <summary>
	/// The torch group of the plasma workspace: the torch menu and the duty cycle.
	/// </summary>
	public partial class PlasmaTorchControlView :
		PlasmaTorchControlViewBase
	{
		public PlasmaTorchControlView()
		{
			InitializeComponent();

			this.WhenActivated(disposables =>
			{
				this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpTorch.Header)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.TorchMenuVm, view => view.menuTorch.ViewModel)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.DutyCycleTitle, view => view.hdrDutyCycle.Text)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.DutyCycleText, view => view.txtDutyCycle.Text)
					.DisposeWith(disposables);
			});
		}
	}
}
