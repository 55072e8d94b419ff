/*
 * Code-behind for a ReactiveUI WPF view that shows machine status, lifters, amplifiers, EtherCAT
 * buses, active health issues and output overrides. While the view is active, one-way bindings
 * feed each view-model collection into a list's ItemsSource. They also turn boolean flags into
 * visibility for lists, empty-text placeholders and whole cards. A mouse-wheel handler forwards
 * wheel input to the scrollStatus element.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Solsarel.Cnc.Gui.Machine.WPF;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status {
	/// <summary>
	/// Closes the generic WPF base over MachineStatusWorkspaceVm, so the partial view class has a
	/// non-generic base type.
	/// </summary>
	public class MachineStatusWorkspaceViewBase : MachineStatusWorkspaceViewBaseWpf<MachineStatusWorkspaceVm> { }

	public partial class MachineStatusWorkspaceView : MachineStatusWorkspaceViewBase {
		/// <summary>
		/// Marks the incoming wheel event handled so the control that received it does not use it.
		/// It then raises a new MouseWheel event with the same device, timestamp and delta on
		/// scrollStatus, which scrolls in its place.
		/// </summary>
		private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			e.Handled = true;
			scrollStatus.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) {
				RoutedEvent = Mouse.MouseWheelEvent,
				Source = scrollStatus
			});
		}

		public MachineStatusWorkspaceView() {
			// Must run before the bindings below, because they reach named elements such as
			// lstLifters and grpEthercat that it creates.
			this.InitializeComponent();

			// Bindings are created on each activation and disposed through the disposables scope
			// on deactivation, so they don't pile up across activations.
			this.WhenActivated(disposables => {
				//Bind the lists
				this.OneWayBind(ViewModel, vm => vm.MachineStatus, view => view.lstMachineStatus.ItemsSource)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.Lifters, view => view.lstLifters.ItemsSource)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.StandaloneAmplifiers, view => view.lstAmplifiers.ItemsSource)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.EthercatBuses, view => view.lstEthercatStatus.ItemsSource)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.ActiveHealthIssues, view => view.lstActiveHealthIssues.ItemsSource)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.OutputOverrides, view => view.lstOutputOverrides.ItemsSource)
					.DisposeWith(disposables);

				//Bind the visibility of empty text
				this.OneWayBind(ViewModel, vm => vm.HasAmplifiers, view => view.lstAmplifiers.Visibility, hasAmps => hasAmps ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
				// Each list and its placeholder text use opposite mappings, so only one shows. For
				// example, HasAmplifiers false collapses lstAmplifiers and shows txtNoAmplifiers.
				this.OneWayBind(ViewModel, vm => vm.HasAmplifiers, view => view.txtNoAmplifiers.Visibility, hasAmps => hasAmps ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.HasLifters, view => view.lstLifters.Visibility, hasLifters => hasLifters ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.HasActiveHealthIssues, view => view.lstActiveHealthIssues.Visibility, hasIssues => hasIssues ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.HasActiveHealthIssues, view => view.txtNoActiveHealthIssues.Visibility, hasIssues => hasIssues ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);
				// The health placeholder text comes from the view model, not from a fixed string,
				// so its wording can change at run time.
				this.OneWayBind(ViewModel, vm => vm.MachineHealthEmptyText, view => view.txtNoActiveHealthIssues.Text).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.HasLifters, view => view.txtNoLifters.Visibility, hasLifters => hasLifters ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);

				// Output overrides follow the same list-or-placeholder pairing, keyed on
				// HasOutputOverrides.
				this.OneWayBind(ViewModel, vm => vm.HasOutputOverrides, view => view.lstOutputOverrides.Visibility, hasOutputs => hasOutputs ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.HasOutputOverrides, view => view.txtNoOutputOverrides.Visibility, hasOutputs => hasOutputs ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);

				//Bind the visibility of the ethercat card
				this.OneWayBind(ViewModel, vm => vm.HasEthercat, view => view.grpEthercat.Visibility, present => present ? Visibility.Visible : Visibility.Collapsed)
					.DisposeWith(disposables);

				//Watch for amplifier card presence to toggle the machine health card span
				this.WhenAnyValue(v => v.ViewModel!.HasStandaloneAmplifiers)
					.Subscribe(present => Grid.SetColumnSpan(grpMachineHealth, present ? 1 : 2))
					.DisposeWith(disposables);

				//Bind the visibility of the amplifier card
				this.OneWayBind(ViewModel, vm => vm.HasStandaloneAmplifiers, view => view.grpAmplifiers.Visibility, present => present ? Visibility.Visible : Visibility.Collapsed)
					.DisposeWith(disposables);
			});
		}
	}
}
