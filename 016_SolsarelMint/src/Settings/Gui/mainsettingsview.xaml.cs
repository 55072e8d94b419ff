/*
 * Binds the settings page: the view model's list fills the selector, its title becomes the group
 * header, and the selected entry is shown in a view model host.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Solsarel.Core.Gui.Controls.WPF;
using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui
{
    public class MainSettingsViewBase : ReactiveUserControl<MainSettingsVm> { }

    /// <summary>
    /// Interaction logic for MainSettingsView.xaml
    /// </summary>
    public partial class MainSettingsView : MainSettingsViewBase
    {

        public MainSettingsView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.SettingsVms, view => view.lstSettings.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpSettings.Header).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ActiveSettingsVm, view => view.hostSettingVm.ViewModel).DisposeWith(disposables);
                // Selection is bound both ways, so clicking an item sets ActiveSettingsVm and
                // setting it from code moves the selection; the host above then shows that item.
                this.Bind(ViewModel, vm => vm.ActiveSettingsVm, view => view.lstSettings.SelectedItem).DisposeWith(disposables);
            });
        }
    }
}
