/*
 * Binds a spindle override panel to its view model: the group header, start and stop button
 * captions and commands, and a speed entry fed by a nested speed sub-model.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Machine.Spindle.Gui.WPF
{
	/// <summary>
	/// XAML cannot name a generic base class, so this closed ReactiveUserControl type is what the
	/// partial view derives from.
	/// </summary>
	public class SpindleOverrideViewBase : ReactiveUserControl<SpindleOverrideVm> { }

	public partial class SpindleOverrideView : SpindleOverrideViewBase
	{
		public SpindleOverrideView()
		{
			InitializeComponent();
			// Runs on every activation, and each binding is added to the disposables so all of
			// them are released together when the view deactivates.
			this.WhenActivated(disposables =>
			{
				// Simple bindings.
				this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpSpindleOver.Header).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.StartTitle, view => view.btnStart.Content).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.StartCommand, view => view.btnStart).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.StopTitle, view => view.btnStop.Content).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.StopCommand, view => view.btnStop).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.SpeedVm.Title, view => view.hdrSpeed.Text).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.SpeedVm.UserInput, view => view.txtSpeed.ViewModel).DisposeWith(disposables);
			});
		}
	}
}
