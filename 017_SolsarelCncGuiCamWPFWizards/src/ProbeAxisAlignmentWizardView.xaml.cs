/*
 * A WPF view for a probe axis alignment wizard that connects its input, action and result controls
 * to a ProbeAxisAlignmentWizard view model through ReactiveUI bindings. The bindings are created
 * each time the view activates, and they are disposed together when it deactivates. Inputs flow
 * into the view model through two-way combo box selections and through numeric field controls that
 * receive their own sub-view-models. Output flows back as titles, a status line, and a results
 * group that only appears once a result exists. Keyboard focus handlers tell the view model to
 * lock or unlock keys while a field is being edited.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    public partial class ProbeAxisAlignmentWizardView : ProbeAxisAlignmentWizardViewBase
    {
        public ProbeAxisAlignmentWizardView()
        {
            InitializeComponent();

            // Every binding is added to the activation's disposables, so deactivating the view
            // drops all of its subscriptions at once and leaves none attached to an old view
            // model.
            this.WhenActivated(disposables =>
            {
                // The same Title fills both the group header and the separate title text block.
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpInputs.Header).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeTargetTitle, view => view.hdrProbeTarget.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeTargets, view => view.cboProbeTarget.ItemsSource).DisposeWith(disposables);
                // This is a two-way binding, so picking an entry writes SelectedProbeTarget back,
                // and a change in the view model moves the combo box selection; the axis combos
                // below follow the same pattern.
                this.Bind(ViewModel, vm => vm.SelectedProbeTarget, view => view.cboProbeTarget.SelectedItem).DisposeWith(disposables);
                // The single InputsEnabled flag gates every input control in this block, so one
                // view model property can freeze the whole form.
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboProbeTarget.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SearchAxisTitle, view => view.hdrSearchAxis.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SearchAxisChoices, view => view.cboSearchAxis.ItemsSource).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedSearchAxis, view => view.cboSearchAxis.SelectedItem).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboSearchAxis.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TravelAxisTitle, view => view.hdrTravelAxis.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.TravelAxisChoices, view => view.cboTravelAxis.ItemsSource).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedTravelAxis, view => view.cboTravelAxis.SelectedItem).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboTravelAxis.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SearchDistanceVm.Title, view => view.hdrSearchDistance.Text).DisposeWith(disposables);
                // The field control gets the whole UserInput object as its ViewModel rather than a
                // text value, so editing and display of the number happen through that object; the
                // step delta, count and clearance fields work the same way.
                this.OneWayBind(ViewModel, vm => vm.SearchDistanceVm.UserInput, view => view.txtSearchDistance.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtSearchDistance.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.StepDeltaVm.Title, view => view.hdrStepDelta.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.StepDeltaVm.UserInput, view => view.txtStepDelta.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtStepDelta.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.CountVm.Title, view => view.hdrCount.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CountVm.UserInput, view => view.txtCount.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtCount.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ClearanceVm.Title, view => view.hdrClearance.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ClearanceVm.UserInput, view => view.txtClearance.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtClearance.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.GenerateTitle, view => view.btnGenerate.Content).DisposeWith(disposables);
                // The button click runs GenerateProgram, and the button's enabled state follows
                // the command's ability to execute.
                this.BindCommand(ViewModel, vm => vm.GenerateProgram, view => view.btnGenerate).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputStatusText, view => view.txtInputStatus.Text).DisposeWith(disposables);
                // Collapsed rather than Hidden means the status line takes no layout space while
                // HasInputStatus is false.
                this.OneWayBind(ViewModel, vm => vm.HasInputStatus,
                    view => view.txtInputStatus.Visibility,
                    hasStatus => hasStatus ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ResultsTitle, view => view.grpResults.Header).DisposeWith(disposables);
                // The results group stays collapsed until HasResult is true, while the text
                // bindings below keep updating even when it is hidden.
                this.OneWayBind(ViewModel, vm => vm.HasResult,
                    view => view.grpResults.Visibility,
                    hasResult => hasResult ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                // Each result row pairs a title with text that arrives already formatted, so this
                // view does no number formatting itself.
                this.OneWayBind(ViewModel, vm => vm.DriftTitle, view => view.hdrDrift.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DriftText, view => view.txtDrift.Text).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.AngleTitle, view => view.hdrAngle.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.AngleText, view => view.txtAngle.Text).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TravelTitle, view => view.hdrTravel.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.TravelText, view => view.txtTravel.Text).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.EndpointTitle, view => view.hdrEndpoint.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.EndpointText, view => view.txtEndpoint.Text).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SpreadTitle, view => view.hdrSpread.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SpreadText, view => view.txtSpread.Text).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.PointsTitle, view => view.hdrPoints.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PointsText, view => view.txtPoints.Text).DisposeWith(disposables);
            });
        }

        private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The null-conditional call makes this a no-op when no view model is set yet.
            ViewModel?.LockKeys();
        }

        private void Field_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Pairs with the focus-gained handler, and it calls whichever view model is current
            // when focus leaves.
            ViewModel?.UnlockKeys();
        }
    }
}
