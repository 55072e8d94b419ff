/*
 * Keeps a toolbar list of workspace tabs in step with the workspace manager, in both directions,
 * while the view is active. Changes to the tab list rebind the list and reselect the active tab.
 * Changes to the active tab move the selection, and a user selection sets the manager's active
 * tab. Reference checks on each side stop the two paths from feeding each other.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;
using ReactiveUI;

namespace Solsarel.Mint {
	public class WorkspaceToolbarMenuEntryViewBase : ReactiveUserControl<WorkspaceToolbarMenuEntryVm> { }

	public partial class WorkspaceToolbarMenuEntryView : WorkspaceToolbarMenuEntryViewBase {
		public WorkspaceToolbarMenuEntryView() {
			
			this.InitializeComponent();

			this.WhenActivated(disposables => {
				this.ViewModel.WorkspaceManager.TabVms.Connect()
					.ObserveOn(RxApp.MainThreadScheduler)
					.Bind(out var workspaceTabs)
					.Subscribe(_ => {
						this.lstWorkspaces.ItemsSource = workspaceTabs;
						this.SelectActiveWorkspace();
					})
					.DisposeWith(disposables);

				this.ViewModel.WorkspaceManager
					.WhenAnyValue(x => x.ActiveTabVm)
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ => this.SelectActiveWorkspace())
					.DisposeWith(disposables);

				this.lstWorkspaces.SelectionChanged += this.OnWorkspaceSelectionChanged;
				// Detaches the selection handler when the view deactivates, so a reactivation does
				// not attach it twice.
				Disposable.Create(() => this.lstWorkspaces.SelectionChanged -= this.OnWorkspaceSelectionChanged)
					.DisposeWith(disposables);
			});
		}

		private void OnWorkspaceSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (this.ViewModel?.WorkspaceManager == null) {
				return;
			}

			// Ignores a cleared selection or an item that is not a tab, so deselecting never
			// clears the active tab.
			if (this.lstWorkspaces.SelectedItem is not TabVm selectedTab) {
				return;
			}

			if (ReferenceEquals(this.ViewModel.WorkspaceManager.ActiveTabVm, selectedTab)) {
				return;
			}

			this.ViewModel.WorkspaceManager.ActiveTabVm = selectedTab;
		}

		private void SelectActiveWorkspace() {
			TabVm? activeWorkspace = this.ViewModel?.WorkspaceManager?.ActiveTabVm;
			// With no active tab, the current list selection is left as it is.
			if (activeWorkspace == null) {
				return;
			}

			if (ReferenceEquals(this.lstWorkspaces.SelectedItem, activeWorkspace)) {
				return;
			}

			this.lstWorkspaces.SelectedItem = activeWorkspace;
		}
	}
}
