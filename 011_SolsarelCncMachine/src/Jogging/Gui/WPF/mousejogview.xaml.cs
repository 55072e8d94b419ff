/*
 * Frames the jog panel in a group box whose header comes from the view model's Title. It passes
 * the jog button layout and jog feed radio group view models to two host controls. All three
 * bindings live only while the view is active.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
	/// <summary>
	/// Interaction logic for MouseJogView.xaml
	/// </summary>
	public partial class MouseJogView : MouseJogViewBase
	{
		public MouseJogView()
		{
			this.InitializeComponent();

			this.WhenActivated(disposables =>
			{
				this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.grpJog.Header).DisposeWith(disposables);
				// One-way bindings, so replacing either view model on MouseJogVm during activation
				// pushes the new one into its host.
				this.OneWayBind(this.ViewModel, vm => vm.JogButtonLayoutVm, view => view.vmhostJogButtons.ViewModel).DisposeWith(disposables);
				this.OneWayBind(this.ViewModel, vm => vm.JogFeedsRadioGroupVm, view => view.vmhostJogFeeds.ViewModel).DisposeWith(disposables);
			});
		}
	}
}
