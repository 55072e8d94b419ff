/*
 * Shows a wizard workspace by handing each child view model of WizardWorkspaceVm to its own host
 * control while the view is active. It also rebuilds the grid layout from two flags,
 * SharedShellActive and InsightPanelActive. Each time either flag changes, UpdateSharedShell sets
 * column widths, visibilities and the wizard host's column placement. All bindings and the
 * subscription end on deactivation.
 */
using System;
using System.Reactive.Disposables;
using Solsarel.Cnc.Cam.Wizards;
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards {
	public partial class WizardWorkspaceView : WizardWorkspaceViewBase {

		public WizardWorkspaceView() {
			InitializeComponent();

			this.WhenActivated(disposables => {

				this.OneWayBind(ViewModel, vm => vm.ActiveWizardVm, view => view.hostWizard.ViewModel)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.ActiveWizardInsightVm, view => view.hostInsight.ViewModel)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.CurrentCommandsVm, view => view.hostCommands.ViewModel)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.MachineOverrideVm, view => view.hostOverride.ViewModel)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.WorkProbeOverrideVm, view => view.hostProbeOverride.ViewModel)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.MouseJogVm, view => view.hostJog.ViewModel)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.JogIncrementVm, view => view.hostJogInc.ViewModel)
					.DisposeWith(disposables);

				// WhenAnyValue emits the current pair on subscription and again on each change of
				// either flag, so the layout is set up before any change occurs.
				this.WhenAnyValue(x => x.ViewModel.SharedShellActive, x => x.ViewModel.InsightPanelActive, (sharedShellActive, insightPanelActive) => new {
					SharedShellActive = sharedShellActive,
					InsightPanelActive = insightPanelActive
				})
					.Subscribe(shell => UpdateSharedShell(shell.SharedShellActive, shell.InsightPanelActive))
					.DisposeWith(disposables);
			});
		}


		/// <summary>
		/// The column indexes used here imply four grid columns: 0 shared controls, 1 wizard, 2
		/// splitter, 3 insight.
		/// </summary>
		private void UpdateSharedShell(bool sharedShellActive, bool insightPanelActive) {
			this.sharedControls.Visibility = sharedShellActive ? Visibility.Visible : Visibility.Collapsed;
			this.leftColumn.Width = sharedShellActive ? GridLength.Auto : new GridLength(0);

			// The insight flag has no effect unless the shared shell is on, so the insight host
			// and splitter stay collapsed whenever the shell is off.
			bool showInsightPanel = sharedShellActive && insightPanelActive;
			this.hostInsight.Visibility = showInsightPanel ? Visibility.Visible : Visibility.Collapsed;
			this.insightSplitter.Visibility = showInsightPanel ? Visibility.Visible : Visibility.Collapsed;

			this.wizardColumn.Width = new GridLength(1, GridUnitType.Star);
			// With the insight panel shown, wizard and insight are both 1-star, so they split the
			// width left after the shared controls and the 6-unit splitter equally.
			this.splitterColumn.Width = showInsightPanel ? new GridLength(6) : new GridLength(0);
			this.insightColumn.Width = showInsightPanel ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

			Grid.SetColumn(this.hostWizard, sharedShellActive ? 1 : 0);
			// Shell off gives column 0, span 4 (the full width). Shell on with insight gives
			// column 1, span 1. Shell on without insight gives column 1, span 3, covering the
			// zero-width splitter and insight columns.
			Grid.SetColumnSpan(this.hostWizard, sharedShellActive ? (showInsightPanel ? 1 : 3) : 4);
		}
	}
}
