/*
 * Drives a toolbar health indicator. While the view is active, it copies the view model's content,
 * tooltip, title and enabled flag onto its controls. It also turns the view model's State into
 * three lamps, of which at most one is lit. Clicking the button opens a popup that holds the
 * health content.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Solsarel.Cnc.Machine.Automatic;
using ReactiveUI;

namespace Solsarel.Mint {
	public partial class MachineHealthToolbarMenuView : MachineHealthToolbarMenuViewBase {
		/// <summary>
		/// These brushes are static and shared by every instance of the view. A lamp that does not
		/// match the current state gets this one.
		/// </summary>
		private static readonly Brush InactiveBrush = new SolidColorBrush(Color.FromRgb(0x0C, 0x0C, 0x0C));
		private static readonly Brush ReadyBrush = new SolidColorBrush(Color.FromRgb(0x32, 0xA8, 0x52));
		private static readonly Brush WarningBrush = new SolidColorBrush(Color.FromRgb(0xEB, 0xA4, 0x24));
		private static readonly Brush FaultBrush = new SolidColorBrush(Color.FromRgb(0xD6, 0x37, 0x2F));

		public MachineHealthToolbarMenuView() {
			InitializeComponent();
			this.WhenActivated(disposables => {
				this.OneWayBind(ViewModel, vm => vm.ContentVm, view => view.healthContent.ViewModel).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.Tooltip, view => view.btnHealth.ToolTip).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtStatus.Text).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.Enabled, view => view.btnHealth.IsEnabled).DisposeWith(disposables);
				this.WhenAnyValue(view => view.ViewModel!.State).Subscribe(ApplyState).DisposeWith(disposables);
			});
		}

		private void BtnHealth_Click(object sender, RoutedEventArgs e) {
			popHealth.IsOpen = true;
		}

		/// <summary>
		/// Each lamp is compared with exactly one state value. Fault, Warn and Ready each light
		/// only their own lamp, and any other value leaves all three inactive.
		/// </summary>
		private void ApplyState(MachineHealthState state) {
			lampFault.Fill = state == MachineHealthState.Fault ? FaultBrush : InactiveBrush;
			lampWarning.Fill = state == MachineHealthState.Warn ? WarningBrush : InactiveBrush;
			lampReady.Fill = state == MachineHealthState.Ready ? ReadyBrush : InactiveBrush;
		}
	}
}
