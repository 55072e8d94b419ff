/*
 * Wires a THC control panel view to its PlasmaThcControlVm through ReactiveUI bindings that are
 * set up each time the control is activated. Most bindings are one-way, copying titles, voltage
 * and offset text, and slider limits from the view model into named XAML elements. The manual
 * offset and edge sensitivity sliders are bound two-way, so dragging them writes back to the view
 * model's input values. Every binding is added to the activation's disposables, so it is removed
 * when the view deactivates and created again on the next activation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;

using Solsarel.Cnc.Plasma.Gui.WPF;



namespace Solsarel.Cnc.Plasma.Gui.WPF
{
	/// <summary>
	/// Closes the generic ReactiveUserControl over PlasmaThcControlVm, which gives the view a typed
	/// ViewModel property.
	/// </summary>
	public class PlasmaThcControlViewBase :
		ReactiveUserControl<PlasmaThcControlVm>
	{
	}


	public partial class PlasmaThcControlView :
		PlasmaThcControlViewBase,
		System.Windows.Markup.IComponentConnector
	{
		public PlasmaThcControlView()
		{
			// Creates the named XAML elements, such as grpThc and the sliders, that the bindings
			// below target.
			InitializeComponent();

			this.WhenActivated(disposables =>
			{
				this
					.OneWayBind(
						ViewModel,
						vm => vm.Title,
						view => view.grpThc.Header)
					.DisposeWith(disposables);

				// Manually handle ThcMenu update via menuThc.ViewModel = vm
				this
					.OneWayBind(
						ViewModel,
						vm => vm.ThcMenuVm,
						view => view.menuThc.ViewModel)
					.DisposeWith(disposables);

				// Manually handle Voltage Display updates
				this
					.OneWayBind(
						ViewModel,
						vm => vm.VoltageTitle,
						view => view.hdrVolt.Text)
					.DisposeWith(disposables);

				this
					.OneWayBind(
						ViewModel,
						vm => vm.VoltageDisplay,
						view => view.txtVolt.Text)
					.DisposeWith(disposables);

				this
					.OneWayBind(
						ViewModel,
						vm => vm.AppliedOffsetVm.Title,
						view => view.hdrOffset.Text)
					.DisposeWith(disposables);

				this
					.OneWayBind(
						ViewModel,
						vm => vm.AppliedOffsetVm.UserInput.DisplayValue,
						view => view.txtOffset.Text)
					.DisposeWith(disposables);

				this
					.OneWayBind(
						ViewModel,
						vm => vm.ManualOffsetVm.Title,
						view => view.hdrManualOffset.Text)
					.DisposeWith(disposables);

				// Two-way binding: moving the slider updates ManualOffsetVm.UserInput.Value, and a
				// change made in the view model moves the slider.
				this
					.Bind(
						ViewModel,
						vm => vm.ManualOffsetVm.UserInput.Value,
						view => view.sliderManualOffset.Value)
					.DisposeWith(disposables);

				this
					.OneWayBind(
						ViewModel,
						vm => vm.ManualOffsetVm.UserInput.MaxValue,
						view => view.sliderManualOffset.Maximum)
					.DisposeWith(disposables);

				this
					.OneWayBind(
						ViewModel,
						vm => vm.ManualOffsetVm.UserInput.MinValue,
						view => view.sliderManualOffset.Minimum)
					.DisposeWith(disposables);

				// Tick spacing is set directly rather than bound, and it is set again on each
				// activation. Manual offset uses whole steps, while edge sensitivity uses 0.1.
				this.sliderManualOffset.TickFrequency = 1.0;


				this
					.OneWayBind(
						ViewModel,
						vm => vm.EdgeSensitivityModifierVm.Title,
						view => view.hdrEdgeSensitivity.Text)
					.DisposeWith(disposables);

				this
					.Bind(
						ViewModel,
						vm => vm.EdgeSensitivityModifierVm.UserInput.Value,
						view => view.sliderEdgeSensitivity.Value)
					.DisposeWith(disposables);

				this
					.OneWayBind(
						ViewModel,
						vm => vm.EdgeSensitivityModifierVm.UserInput.MaxValue,
						view => view.sliderEdgeSensitivity.Maximum)
					.DisposeWith(disposables);

				this
					.OneWayBind(
						ViewModel,
						vm => vm.EdgeSensitivityModifierVm.UserInput.MinValue,
						view => view.sliderEdgeSensitivity.Minimum)
					.DisposeWith(disposables);

				this.sliderEdgeSensitivity.TickFrequency = 0.1;

				this
					.OneWayBind(
						ViewModel,
						vm => vm.EdgeModifierSensitivityRange,
						view => view.txtEdgeSensitivityRange.Text)
					.DisposeWith(disposables);
			});
		}
	}
}
