/*
 * Declares the reactive base for the user settings view. While active, it binds two titled
 * choices: linear units and default workspace. Each gets a header from the option's title, a combo
 * box filled from the view model's available list, and a two-way selection bound to the option's
 * value.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

using Solsarel.Core.Gui;

using Solsarel.Cnc.Workspaces;

namespace Solsarel.Mint.Settings.Gui {
    public class UserSettingsViewBase : ReactiveUserControl<UserSettingsVm> { }

    public partial class UserSettingsView : UserSettingsViewBase {
        public UserSettingsView() {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable disposables) => {
                this.OneWayBind(
                    ViewModel,
                    vm => vm.LinearUnitsVm.Title,
                    view => view.hdrLinearUnits.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                    ViewModel,
                    vm => vm.AvailableLinearUnits,
                    view => view.cmbLinearUnits.ItemsSource)
                    .DisposeWith(disposables);

                // SelectedValue writes back to LinearUnitsVm.Value, which the view model watches
                // to change the user length unit.
                this.Bind(
                    ViewModel,
                    vm => vm.LinearUnitsVm.Value,
                    view => view.cmbLinearUnits.SelectedValue)
                    .DisposeWith(disposables);

                this.OneWayBind(
                    ViewModel,
                    vm => vm.DefaultWorkspaceTypeVm.Title,
                    view => view.hdrDefaultWorkspace.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                    ViewModel,
                    vm => vm.AvailableWorkspaces,
                    view => view.cmbWorkspaces.ItemsSource)
                    .DisposeWith(disposables);

                // Two-way, so choosing a workspace updates DefaultWorkspaceTypeVm.Value, which the
                // view model watches to store the default workspace.
                this.Bind(
                    ViewModel,
                    vm => vm.DefaultWorkspaceTypeVm.Value,
                    view => view.cmbWorkspaces.SelectedValue)
                    .DisposeWith(disposables);
            });
        }
    }
}
