/*
 * Code-behind for the plasma tech selection panel. It binds the group title and switches between a
 * summary host and an override host according to EnableOverride. It also forwards the assign
 * button click to the view model's command.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Tech.Plasma.Gui.Selection;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Plasma
{
	public partial class PlasmaWorkspaceTechSelectionView
	{

		public PlasmaWorkspaceTechSelectionView ()
		{
			InitializeComponent ();

			this.WhenActivated (
				disposables =>
				{
					this.OneWayBind (ViewModel, vm => vm.Title, view => view.grpSetting.Header).DisposeWith (disposables);

					this.OneWayBind (ViewModel, vm => vm.SummaryVm, view => view.hostSummary.ViewModel).DisposeWith (disposables);
					this.OneWayBind (ViewModel, vm => vm.OverrideVm, view => view.hostOverride.ViewModel).DisposeWith (disposables);

					// With the next binding's inverted converter, exactly one of the override and
					// summary hosts is visible at any time.
					this.OneWayBind (ViewModel, vm => vm.EnableOverride, view => view.hostOverride.Visibility).DisposeWith (disposables);
					this.OneWayBind (ViewModel, vm => vm.EnableOverride, view => view.hostSummary.Visibility, over => over ? Visibility.Collapsed : Visibility.Visible).DisposeWith (disposables);
				}
			);
		}

		private void btnAssignSetting_Click(object sender, RoutedEventArgs e)
		{
			// Subscribing is what starts the command; when there is no view model the click does
			// nothing.
			ViewModel?.AssignConsumableSetting.Execute().Subscribe().Dispose();
		}
	}
}
