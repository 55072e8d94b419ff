/*
 * Shows a repository as a list of edit tabs beside the editor for the chosen tab. Tabs fills the
 * list, and the list's selection is bound both ways to SelectedEditTab. SelectedEditVm is handed
 * to a nested view as its view model.
 */
namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

using System.Reactive.Disposables;
using ReactiveUI;

public class PlasmaTechRepositoryViewBase
: ReactiveUserControl<PlasmaTechRepositoryVm>
{
}

/// <summary>
/// Interaction logic for PlasmaTechRepositoryView.xaml
/// </summary>
public partial class PlasmaTechRepositoryView
: PlasmaTechRepositoryViewBase
{
    public PlasmaTechRepositoryView()
    {
        this.InitializeComponent();
        this.WhenActivated(
            disposables => 
            {
                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.Tabs,
                        view => view.itemsEditTabs.ItemsSource)
                    .DisposeWith( disposables );
                this.Bind(
                        this.ViewModel,
                        vm => vm.SelectedEditTab,
                        view => view.itemsEditTabs.SelectedItem)
                    .DisposeWith( disposables );
                // The nested view follows SelectedEditVm, not the selected tab directly.
                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.SelectedEditVm,
                        view => view.viewSelectedEditTab.ViewModel)
                    .DisposeWith( disposables );
            });
    }
}
