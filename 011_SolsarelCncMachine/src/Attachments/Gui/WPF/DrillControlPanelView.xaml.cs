/*
 * Binds the drill control panel's status list, purge-target combo box and drill list to the view
 * model while the view is active; the bindings are disposed together on deactivation.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Attachments.Gui.WPF;

/// <summary>
/// Closes the generic ReactiveUserControl over the view model so the XAML partial class can name a
/// non-generic base type.
/// </summary>
public class DrillControlPanelViewBase : ReactiveUserControl<DrillControlPanelVm> { }

/// <summary>
///     MVVM View for <see cref="DrillControlPanelVm" />.
/// </summary>
/// <remarks>
///     Initializes a new instance of the <see cref="DrillControlPanelView" />
///     class.
/// </remarks>
public partial class DrillControlPanelView : DrillControlPanelViewBase
{
	public DrillControlPanelView()
	{
		InitializeComponent();

		this.WhenActivated(disposables =>
		{
			this.OneWayBind(ViewModel,
					vm => vm.GlobalStatusRows,
					v => v.lstGlobalStatus.ItemsSource)
				.DisposeWith(disposables);

			this.OneWayBind(ViewModel,
					vm => vm.PurgeTargets,
					v => v.cmbPurgeTarget.ItemsSource)
				.DisposeWith(disposables);

			// Two-way binding: picking a combo item sets SelectedPurgeTarget, and setting it in
			// the view model reselects the item.
			this.Bind(ViewModel,
					vm => vm.SelectedPurgeTarget,
					v => v.cmbPurgeTarget.SelectedItem)
				.DisposeWith(disposables);

			this.OneWayBind(ViewModel,
					vm => vm.Drills,
					v => v.lstDrills.ItemsSource)
				.DisposeWith(disposables);
		});
	}
}
