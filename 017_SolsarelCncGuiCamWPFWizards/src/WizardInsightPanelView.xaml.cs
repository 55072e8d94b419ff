/*
 * Shows a WizardInsightVm as a panel of title, status, summary, metric lists, a plot, location
 * results and guidance. The bindings exist only while the view is active: WhenActivated creates
 * them and DisposeWith removes them on deactivation. Most content properties are paired with a
 * Has* flag whose binding converts true to Visible and false to Collapsed. A collapsed section
 * takes no layout space, so empty sections leave no gaps.
 */
using System.Reactive.Disposables;
using System.Windows;
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    /// <summary>
    /// Closes the generic ReactiveUserControl over WizardInsightVm so the partial view below has a
    /// non-generic base type.
    /// </summary>
    public class WizardInsightPanelViewBase : ReactiveUserControl<WizardInsightVm>
    {
    }

    public partial class WizardInsightPanelView : WizardInsightPanelViewBase
    {
        public WizardInsightPanelView()
        {
            // Must come first because it creates the named controls (txtTitle, lstPrimary and so
            // on) that every binding below refers to.
            InitializeComponent();

            // The lambda runs on each activation, so bindings are rebuilt when the view is shown
            // again and released when it is removed.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.StatusText, view => view.txtStatus.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SummaryText, view => view.txtSummary.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.HasSummaryText, view => view.txtSummary.Visibility,
                    hasText => hasText ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.PrimaryMetrics, view => view.lstPrimary.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.HasPrimaryMetrics, view => view.lstPrimary.Visibility,
                    hasMetrics => hasMetrics ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                // The custom plot element redraws when this binding assigns a new Plot object,
                // because its dependency property is registered with AffectsRender.
                this.OneWayBind(ViewModel, vm => vm.Plot, view => view.plotView.Plot).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.HasPlot, view => view.plotView.Visibility,
                    hasPlot => hasPlot ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.LocationResults, view => view.lstLocationResults.ItemsSource).DisposeWith(disposables);
                // Visibility is bound on the surrounding grid, not the list, so the whole results
                // block disappears together.
                this.OneWayBind(ViewModel, vm => vm.HasLocationResults, view => view.gridLocationResults.Visibility,
                    hasResults => hasResults ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.DetailMetrics, view => view.lstDetails.ItemsSource).DisposeWith(disposables);
                // Hides the entire expander, header included, when there are no detail metrics.
                this.OneWayBind(ViewModel, vm => vm.HasDetailMetrics, view => view.expDetails.Visibility,
                    hasMetrics => hasMetrics ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.GuidanceItems, view => view.lstGuidance.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.HasGuidanceItems, view => view.lstGuidance.Visibility,
                    hasItems => hasItems ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
            });
        }
    }
}
