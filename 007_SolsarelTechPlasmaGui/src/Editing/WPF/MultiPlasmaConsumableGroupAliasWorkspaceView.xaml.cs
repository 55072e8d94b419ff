/*
 * Shows a set of documents as tabs. Once the view is activated, the view model's Documents
 * collection fills the tab control, and ActiveDocumentVm follows the selected tab in both
 * directions.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

/// <summary>
/// A non-generic subclass of the generic ReactiveUserControl gives the XAML a concrete base type it
/// can name, because XAML cannot write the type argument itself.
/// </summary>
public class MultiPlasmaConsumableManagementWorkspaceViewBase : ReactiveUserControl<MultiPlasmaConsumableManagementWorkspaceVm>;

/// <summary>
/// Interaction logic for MultiPlasmaConsumableGroupAliasWorkspaceView.xaml
/// </summary>
public partial class MultiPlasmaConsumableManagementWorkspaceView : MultiPlasmaConsumableManagementWorkspaceViewBase
{
    public MultiPlasmaConsumableManagementWorkspaceView()
    {
        this.InitializeComponent();

        // The bindings are made again on each activation and are tied to the disposables, so
        // deactivation removes them instead of letting them pile up.
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(
                    ViewModel,
                    vm => vm.Documents,
                    view => view.tabCtrl.ItemsSource)
                .DisposeWith(disposables);

            this.Bind(
                    ViewModel,
                    vm => vm.ActiveDocumentVm,
                    view => view.tabCtrl.SelectedItem)
                .DisposeWith(disposables);

        });
    }

    private void TabClose_MouseUp(object sender, MouseButtonEventArgs e)
    {


    }
}
