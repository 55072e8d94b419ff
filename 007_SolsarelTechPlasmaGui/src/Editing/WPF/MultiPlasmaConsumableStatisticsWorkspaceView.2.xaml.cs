/*
 * Connects a statistics panel to its view model: a plasma-unit combo box, start and end date
 * pickers, a summary box and a generate button. Titles and labels flow one way from the view
 * model. The selected unit and both dates are two-way, so the user's choices reach the view model.
 * The button runs the GenerateSummary command, and QuerySummaryText is shown read-only.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

public partial class MultiPlasmaConsumableStatisticsWorkspaceView : MultiPlasmaConsumableStatisticsWorkspaceViewBase
{
    public MultiPlasmaConsumableStatisticsWorkspaceView()
    {
        this.InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // Properties -----------------------------------------------------
            this.OneWayBind(
                    ViewModel,
                    vm => vm.PlasmaStatisticsTitle,
                    view => view.grpPlasmaStats.Header)
                .DisposeWith(disposables);
            this.OneWayBind(
                    ViewModel,
                    vm => vm.AvailablePlasmaUnitsTitle,
                    view => view.hdrPlasmaUnit.Text)
                .DisposeWith(disposables);
            // The combo box only accepts a SelectedItem that is in its ItemsSource, so this list
            // binding comes before the selection binding.
            this.OneWayBind(
                    ViewModel,
                    vm => vm.AvailablePlasmaUnits,
                    view => view.cmbPlasmaUnit.ItemsSource)
                .DisposeWith(disposables);
            this.Bind(
                    ViewModel,
                    vm => vm.SelectedPlasmaUnit,
                    view => view.cmbPlasmaUnit.SelectedItem)
                .DisposeWith(disposables);
            this.OneWayBind(
                    ViewModel,
                    vm => vm.StartDateTitle,
                    view => view.hdrStartDate.Text)
                .DisposeWith(disposables);
            // SelectedDate is a nullable date, so clearing the picker writes an empty value back
            // to StartDate. The same applies to EndDate below.
            this.Bind(
                    ViewModel,
                    vm => vm.StartDate,
                    view => view.dateStart.SelectedDate)
                .DisposeWith(disposables);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.EndDateTitle,
                    view => view.hdrEndDate.Text)
                .DisposeWith(disposables);
            this.Bind(
                    ViewModel,
                    vm => vm.EndDate,
                    view => view.dateEnd.SelectedDate)
                .DisposeWith(disposables);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.SummaryTitle,
                    view => view.hdrSummary.Text)
                .DisposeWith(disposables);
            // This binding is one-way, so anything typed into the summary box is never written
            // back to QuerySummaryText.
            this.OneWayBind(
                    ViewModel,
                    vm => vm.QuerySummaryText,
                    view => view.txtSummary.Text)
                .DisposeWith(disposables);

           // Controls -------------------------------------------------------
            this.OneWayBind(
                    ViewModel,
                    vm => vm.GatherDataTitle,
                    view => view.btnGenerateSummary.Content)
                .DisposeWith(disposables);
            // BindCommand runs GenerateSummary when the button is clicked. It also keeps the
            // button enabled or disabled according to whether the command can execute.
            this.BindCommand(
                    ViewModel,
                    vm => vm.GenerateSummary,
                    view => view.btnGenerateSummary)
                .DisposeWith(disposables);


        });

    }
}
