/*
 * Code-behind for the machine health toolbar content. A non-generic base closes
 * ReactiveUserControl over the content view model so XAML can derive from it. On activation the
 * view binds the state text, the details and the open-status command, and it disposes these
 * bindings on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Mint
{
	public class MachineHealthToolbarContentViewBase
		: ReactiveUserControl<MachineHealthToolbarContentVm>
	{ }

	/// <summary>
	/// Interaction logic for MachineHealthToolbarContentView.xaml
	/// </summary>
	public partial class MachineHealthToolbarContentView
		: MachineHealthToolbarContentViewBase
	{
		public MachineHealthToolbarContentView()
		{
			InitializeComponent();

			this.WhenActivated(disposables =>
			{
				this.OneWayBind(ViewModel, vm => vm.StateText, view => view.txtState.Text)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.Details, view => view.txtDetails.Text)
					.DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.OpenStatusCommand, view => view.btnOpenStatus)
					.DisposeWith(disposables);
			});
		}
	}
}
