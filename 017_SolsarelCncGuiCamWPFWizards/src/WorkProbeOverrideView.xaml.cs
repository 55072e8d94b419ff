/*
 * Binds a probe override group box and its lower and raise buttons to a view model, showing the
 * group only while the view model reports it available. All bindings are made on activation and
 * released on deactivation.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using Solsarel.Cnc.Cam.Wizards;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
	public partial class WorkProbeOverrideView : WorkProbeOverrideViewBase
	{
		public WorkProbeOverrideView()
		{
			InitializeComponent();

			// DisposeWith ties each binding to this activation, so no binding outlives the view's
			// deactivation.
			this.WhenActivated(disposables =>
			{
				// False collapses the group rather than hiding it, so it takes no layout space.
				this.OneWayBind(ViewModel, vm => vm.Available, view => view.grpProbeOverride.Visibility,
					(available) => available ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpProbeOverride.Header).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.LowerProbeTitle, view => view.btnLowerProbe.Content).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.LowerProbe, view => view.btnLowerProbe).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.RaiseProbeTitle, view => view.btnRaiseProbe.Content).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.RaiseProbe, view => view.btnRaiseProbe).DisposeWith(disposables);
			});
		}
	}

	//	Defines the generic view functionality
	public class ProbeRectangularTubeWizardViewBase : ReactiveUserControl<ProbeRectangularTubeWizardVm>
	{
		public ProbeRectangularTubeWizardViewBase()
		{
		}
	}
}
