/*
 * Binds the tool changer settings view to its view model once the control is activated. Titles
 * flow one way into headers, the two check boxes bind both ways, and the measure button runs a
 * view model command. Every binding is tied to the activation's disposables, so it is released
 * when the view deactivates.
 */
using ReactiveUI;

using Solsarel.Core.Gui.Controls.WPF;

using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Cnc.Machine.Tooling.Gui.WPF
{
	/// <summary>
	/// Interaction logic for ToolChangerConfigView.xaml
	/// </summary>
	public partial class ToolChangerConfigView : ToolChangerConfigViewBase
	{
		public ToolChangerConfigView()
		{
			this.InitializeComponent();
			// The bindings are made here, not directly in the constructor, so that they exist only
			// while the view is active.
			this.WhenActivated(disposables =>
			{
				this.OneWayBind(ViewModel, vm => vm.ManualChangeLocationVm.Title, view => view.hdrChangePosition.Text)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.ManualChangeLocationVm.PositionVm.XVm, view => view.txtChangeX.ViewModel)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.ManualChangeLocationVm.PositionVm.YVm, view => view.txtChangeY.ViewModel)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.AutomaticallyAcceptManualToolChangeVm.Title, view => view.hdrAutomaticallyChangeManual.Text)
					.DisposeWith(disposables);
				this.Bind(ViewModel, vm => vm.AutomaticallyAcceptManualToolChangeVm.Value, view => view.chkAutomaticallyChangeManual.IsChecked)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.ToolProbeVm.HasEditableVm.Title, view => view.hdrEnableProbe.Text)
					.DisposeWith(disposables);
				this.Bind(ViewModel, vm => vm.ToolProbeVm.HasEditableVm.Value, view => view.chkEnableProbe.IsChecked)
					.DisposeWith(disposables);
				// ReactiveUI converts the boolean to Visibility, so the probe editor shows only
				// while probing is enabled.
				this.OneWayBind(ViewModel, vm => vm.ToolProbeVm.HasEditableVm.Value, view => view.viewProbe.Visibility)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.ToolProbeVm.EditableVmObject, view => view.viewProbe.ViewModel)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.MeasureTitle, view => view.btnMeasureChange.Content)
					.DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.MeasureChangeLocation, view => view.btnMeasureChange)
					.DisposeWith(disposables);
			});
		}
	}

	/// <summary>
	/// Closes ReactiveUserControl over ToolProbeConfigVm, which gives a deriving view a typed
	/// ViewModel.
	/// </summary>
	public class ToolProbeConfigViewBase : ReactiveUserControl<ToolProbeConfigVm>
	{
	}
}
