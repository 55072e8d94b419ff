/*
 * Shows a summary of the current plasma cutting selection by binding view model data into named
 * header and text elements, a nested summary control and a reset button. Each section pairs a
 * child view model's Title with an hdr element and its Value with a txt element. The bindings
 * exist only while the view is active: they are created in the activation block and disposed when
 * the view deactivates. The non-generic base class below fixes the ReactiveUserControl type
 * argument to CutSettingSummaryVm.
 */
using ReactiveUI;
using System.Reactive.Disposables;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    #region Custom UserControl - PlasmaSelectionSummaryView

    public partial class PlasmaSelectionSummaryView : PlasmaSelectionSummaryViewBase
    {
        #region Constructor
        public PlasmaSelectionSummaryView()
        {
            // Creates the named elements such as hdrPlasma and txtPlasma that every binding below
            // targets; the bindings would find those fields null if this call were skipped.
            InitializeComponent();

            // ReactiveUI runs this block on each activation and disposes everything added to the
            // disposables set on deactivation, so a detached view does not keep observing its view
            // model; reactivation builds fresh bindings.
            this.WhenActivated(disposables =>
            {
                // OneWayBind observes the whole expression path, so replacing
                // PlasmaRepositoryNameVm on the view model also updates the header; text typed in
                // the view never flows back.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.PlasmaRepositoryNameVm.Title,
                        view => view.hdrPlasma.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.PlasmaRepositoryNameVm.Value,
                        view => view.txtPlasma.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ConsumableVm.Title,
                        view => view.hdrConsumables.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ConsumableVm.Value,
                        view => view.txtConsumables.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.MaterialVm.Title,
                        view => view.hdrMaterial.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.MaterialVm.Value,
                        view => view.txtMaterial.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ProcessVm.Title,
                        view => view.hdrProcess.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ProcessVm.Value,
                        view => view.txtProcess.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.QualityVm.Title,
                        view => view.hdrQuality.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.QualityVm.Value,
                        view => view.txtQuality.Text)
                    .DisposeWith(disposables);

                // Hands the nested view model object itself, not text, to the hosted control,
                // which then renders it through its own view.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.CutSettingSummaryVm,
                        view => view.hostCutSummary.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ConsumableGroupVm.Title,
                        view => view.hdrConsumableGroup.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ConsumableGroupVm.Value,
                        view => view.txtConsumableGroup.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ConsumablePierceCountVm.Title,
                        view => view.hdrPierceCount.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ConsumablePierceCountVm.Value,
                        view => view.txtPierceCount.Text)
                    .DisposeWith(disposables);

                // The cut time values appear in the elements named for the arc timer.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.ConsumableCutTimeVm.Title,
                        view => view.hdrArcTimer.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ConsumableCutTimeVm.Value,
                        view => view.txtArcTimer.Text)
                    .DisposeWith(disposables);

                // Send Command Plasma
                this.OneWayBind(
                        ViewModel,
                        vm => vm.ResetConsumableStatisticsTitle,
                        view => view.btnResetConsumable.Content)
                    .DisposeWith(disposables);

                // BindCommand sets the ResetConsumableStatistics command on the button, so a click
                // runs it and WPF enables the button according to the command's CanExecute.
                this.BindCommand(
                        ViewModel,
                        vm => vm.ResetConsumableStatistics,
                        view => view.btnResetConsumable)
                    .DisposeWith(disposables);
            });
        }
        #endregion
    }
    #endregion

    #region Base UserControl - CutSettingSummaryViewBase
    public partial class CutSettingSummaryViewBase : ReactiveUserControl<CutSettingSummaryVm>
    {
        #region Constructor
        /// <summary>
        /// Closes the generic ReactiveUserControl over CutSettingSummaryVm, giving a concrete
        /// non-generic class to derive from; the constructor adds no state or logic.
        /// </summary>
        public CutSettingSummaryViewBase()
        {
        }
        #endregion
    }
    #endregion
}
