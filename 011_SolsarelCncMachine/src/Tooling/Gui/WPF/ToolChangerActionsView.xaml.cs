/*
 * Binds a tool changer actions panel to its view model: the group header, a selected-tool entry,
 * and change-tool and probe-tool buttons with their captions and commands.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Machine.Tooling.Gui.WPF
{
	public partial class ToolChangerActionsView : ToolChangerActionsViewBase
	{
		public ToolChangerActionsView()
		{
			InitializeComponent();
			// The bindings are rebuilt on each activation and disposed together on deactivation,
			// so repeated activations do not stack duplicate subscriptions.
			this.WhenActivated(disposables =>
			{
				this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpActions.Header).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.SelectedToolVm.Title, view => view.hdrSelectedTool.Text).DisposeWith(disposables);
				// Passes the selected-tool sub-model's input object to the nested input control's
				// own ViewModel, rather than binding its text.
				this.OneWayBind(ViewModel, vm => vm.SelectedToolVm.UserInput, view => view.txtSelectedTool.ViewModel).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.ChangeToolTitle, view => view.btnChangeTool.Content).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.ChangeToolCommand, view => view.btnChangeTool).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.ProbeToolTitle, view => view.btnProbeTool.Content).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.ProbeToolCommand, view => view.btnProbeTool).DisposeWith(disposables);
			});
		}
	}
}
