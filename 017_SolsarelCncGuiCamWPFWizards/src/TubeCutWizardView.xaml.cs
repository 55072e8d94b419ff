/*
 * Connects the tube-cut wizard's controls to its view model with ReactiveUI bindings while the
 * view is active, and sends per-part delete clicks to the view model's delete command. Titles,
 * headers, the part list, the generated program text and the cut-setting selection flow one way
 * from the view model. The nest name and the pause checkbox are bound both ways, so edits in the
 * view reach the view model. Each numeric field gets its input view model handed to a child
 * control, and the buttons get commands.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Solsarel.Cnc.Cam.Wizards.Cutting;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    /// <summary>
    ///     Interaction logic for TubeCutWizardView.xaml
    /// </summary>
    public partial class TubeCutWizardView : TubeCutWizardViewBase
    {
        public TubeCutWizardView()
        {
            // Must run before the activation block so that the named controls referenced in the
            // bindings exist.
            InitializeComponent();

            // The block runs on each activation. Every binding goes into the activation's
            // disposable set, so it is torn down on deactivation and rebuilt on the next
            // activation rather than piling up.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.GeneratedNgcTitle, view => view.hdrGeneratedNgc.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NestNameVm.Title, view => view.hdrNestName.Text).DisposeWith(disposables);
                // Two-way binding, so text typed into the nest name box is written back to the
                // view model's value.
                this.Bind(ViewModel, vm => vm.NestNameVm.Value, view => view.txtNestName.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.TubeDiameterVm.Title, view => view.hdrTubeDiameter.Text).DisposeWith(disposables);
                // Passes the whole input view model down to the child control, which handles the
                // entry itself; the same pattern repeats for each numeric parameter below.
                this.OneWayBind(ViewModel, vm => vm.TubeDiameterVm.UserInput, view => view.txtTubeDiameter.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PartSpacingVm.Title, view => view.hdrPartSpacing.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PartSpacingVm.UserInput, view => view.txtPartSpacing.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LeadInLengthVm.Title, view => view.hdrLeadInLength.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LeadInLengthVm.UserInput, view => view.txtLeadInLength.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LeadOutLengthVm.Title, view => view.hdrLeadOutLength.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LeadOutLengthVm.UserInput, view => view.txtLeadOutLength.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.OvercutLengthVm.Title, view => view.hdrOvercutLength.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.OvercutLengthVm.UserInput, view => view.txtOvercutLength.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LengthCorrectionVm.Title, view => view.hdrLengthCorrection.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LengthCorrectionVm.UserInput, view => view.txtLengthCorrection.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CoolantDwellSecondsVm.Title, view => view.hdrCoolantDwell.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CoolantDwellSecondsVm.UserInput, view => view.txtCoolantDwell.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PauseBetweenCutsVm.Title, view => view.hdrPauseBetweenCuts.Text).DisposeWith(disposables);
                // Two-way binding to the checkbox's nullable IsChecked, so toggling it in the view
                // updates the view model.
                this.Bind(ViewModel, vm => vm.PauseBetweenCutsVm.Value, view => view.chkPauseBetweenCuts.IsChecked).DisposeWith(disposables);
                // The items control shows whatever collection the view model exposes; the per-row
                // delete button is handled by btnDelete_Click rather than through a binding.
                this.OneWayBind(ViewModel, vm => vm.Parts, view => view.itmParts.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.AddPartTitle, view => view.btnAdd.Content).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CommonParametersTitle, view => view.grpCommonParameters.Header).DisposeWith(disposables);
                // BindCommand gives the button the command, so the button's enabled state follows
                // whether the command can execute.
                this.BindCommand(ViewModel, vm => vm.AddPart, view => view.btnAdd).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.UpdateLengthCorrectionsTitle, view => view.btnUpdateLengthCorrections.Content).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.UpdateAllLengthCorrections, view => view.btnUpdateLengthCorrections).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.GenerateTitle, view => view.btnGenerate.Content).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.GenerateProgram, view => view.btnGenerate).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ClearAllPartsTitle, view => view.btnClearPartList.Content).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.ClearPartList, view => view.btnClearPartList).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PartsTitle, view => view.grpParts.Header).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DebugProgramText, view => view.dbgProgramBox.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PlasmaTechSelectionVm, view => view.cutSettingHost.ViewModel).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Handles the delete button inside each part row; the row's part is read from the button's
        /// Tag.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing if the sender is not a button or its Tag does not hold a TubePartVm.
            if((sender as Button)?.Tag is TubePartVm part)
            {
                // A ReactiveUI command's Execute returns an observable that only runs once
                // subscribed, so the Subscribe call is what triggers the delete; a null view model
                // skips it.
                ViewModel?.DeletePart.Execute(part).Subscribe();
            }
        }
    }
}
