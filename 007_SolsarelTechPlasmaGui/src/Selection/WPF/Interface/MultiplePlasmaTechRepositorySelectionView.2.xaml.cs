/*
 * Connects the multiple-repository selection view to its view model while the view is active. The
 * combo box lists TechSettingControllers and two-way binds the chosen repository, which also
 * becomes the view model of the selection host. EnableOverride swaps the override host in for the
 * summary host. All bindings are added to the activation's disposables, so they are removed when
 * the view deactivates.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Interaction logic for MultiplePlasmaTechSelectionView.xaml
    /// </summary>
    public partial class MultiplePlasmaTechRepositorySelectionView : MultiplePlasmaTechRepositorySelectionViewBase
    {
        public MultiplePlasmaTechRepositorySelectionView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel,
                    vm => vm.PlasmaSelectionTitle,
                    view => view.grpPlasmaSelection.Header)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.TechSettingControllers,
                    view => view.cmbAvailableControllers.ItemsSource)
                    .DisposeWith(disposables);

                // Two-way binding: a pick in the combo box updates SelectedPlasmaTechRepository,
                // and a change made in the view model moves the combo box selection.
                this.Bind(ViewModel,
                    vm => vm.SelectedPlasmaTechRepository,
                    view => view.cmbAvailableControllers.SelectedItem)
                    .DisposeWith(disposables);

                // The same selected repository object is handed to hostSelection, so the detail
                // area follows whatever the combo box shows.
                this.OneWayBind(ViewModel,
                    vm => vm.SelectedPlasmaTechRepository,
                    view => view.hostSelection.ViewModel)
                    .DisposeWith(disposables);

                // The expression follows the SummaryVm.Title chain, so the header also updates if
                // SummaryVm itself is replaced.
                this.OneWayBind(ViewModel,
                    vm => vm.SummaryVm.Title,
                    view => view.grpSetting.Header)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.SummaryVm,
                    view => view.hostSummary.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.OverrideVm,
                    view => view.hostOverride.ViewModel)
                    .DisposeWith(disposables);

                // Uses ReactiveUI's default bool-to-Visibility conversion, so true shows the
                // override host and false collapses it.
                this.OneWayBind(ViewModel,
                    vm => vm.EnableOverride,
                    view => view.hostOverride.Visibility)
                    .DisposeWith(disposables);

                // This converter inverts the one above, so exactly one of hostOverride and
                // hostSummary is visible for any EnableOverride value.
                this.OneWayBind(ViewModel,
                    vm => vm.EnableOverride,
                    view => view.hostSummary.Visibility,
                    over => over ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);
                
                // Controls the whole setting group, so when SummaryIsVisible is false both hosts
                // inside it are hidden whatever EnableOverride says.
                this.OneWayBind(ViewModel,
                    vm => vm.SummaryIsVisible,
                    view => view.grpSetting.Visibility)
                    .DisposeWith(disposables);
            });
        }
    }
}
