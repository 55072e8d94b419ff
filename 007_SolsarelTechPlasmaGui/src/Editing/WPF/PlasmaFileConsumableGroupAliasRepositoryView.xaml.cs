/*
 * Shows the edit tabs of a consumable group alias repository. Tabs fills an items control, whose
 * selection is bound two-way to SelectedEditTab. A nested view shows SelectedEditVm.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

public class FileConsumableGroupAliasRepositoryViewBase : ReactiveUserControl<PlasmaFileConsumableGroupAliasRepositoryVm>;

/// <summary>
/// Interaction logic for FileConsumableGroupAliasRepositoryView.xaml
/// </summary>
public partial class FileConsumableGroupAliasRepositoryView : FileConsumableGroupAliasRepositoryViewBase
{
    public FileConsumableGroupAliasRepositoryView()
    {
        this.InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // bind the instantiated view model to the viewer      
            this.OneWayBind(
                    ViewModel,
                    vm => vm.Tabs,
                    view => view.itemsEditTabs.ItemsSource)
                .DisposeWith(disposables);
            this.Bind(
                    ViewModel,
                    vm => vm.SelectedEditTab,
                    view => view.itemsEditTabs.SelectedItem)
                .DisposeWith(disposables);
            // The nested view gets SelectedEditVm as its ViewModel. Nothing in this view connects
            // the tab selection to that value, so the view model must update it itself.
            this.OneWayBind(
                    ViewModel,
                    vm => vm.SelectedEditVm,
                    view => view.viewSelectedEditTab.ViewModel)
                .DisposeWith(disposables);
        });

    }
}
