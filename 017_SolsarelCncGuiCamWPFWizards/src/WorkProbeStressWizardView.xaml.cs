/*
 * Connects the stress wizard's view model to its WPF controls. Titles and texts flow one way from
 * the view model, each of the three inputs receives its own sub view model, and the generate
 * button runs the program command. Two boolean flags decide whether the input status line and the
 * results group are shown. A field gaining keyboard focus locks keys in the view model, and losing
 * focus unlocks them.
 */
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    public partial class WorkProbeStressWizardView : WorkProbeStressWizardViewBase
    {
        public WorkProbeStressWizardView()
        {
            // Creates the named controls from the markup; the bindings refer to them as fields, so
            // this must run before the view can activate.
            InitializeComponent();

            // The block runs on each activation, and every binding goes into disposables so
            // deactivation removes it; the next activation then binds afresh instead of stacking a
            // second copy.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeSetupText, view => view.txtProbeSetup.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.CycleCountVm.Title, view => view.hdrCycleCount.Text)
                    .DisposeWith(disposables);

                // The input control gets a view model rather than a value; because the path runs
                // through CycleCountVm, replacing that sub view model rebinds the field to the new
                // one.
                this.OneWayBind(ViewModel, vm => vm.CycleCountVm.UserInput, view => view.txtCycleCount.ViewModel)
                    .DisposeWith(disposables);

                // One InputsEnabled flag gates all three inputs: this one and bore diameter and
                // bore depth below.
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtCycleCount.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BoreDiameterVm.Title, view => view.hdrBoreDiameter.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BoreDiameterVm.UserInput, view => view.txtBoreDiameter.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtBoreDiameter.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BoreDepthVm.Title, view => view.hdrBoreDepth.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BoreDepthVm.UserInput, view => view.txtBoreDepth.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtBoreDepth.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.GenerateTitle, view => view.btnGenerate.Content)
                    .DisposeWith(disposables);

                // Clicking the button executes GenerateProgram, and the button is enabled only
                // while that command can execute.
                this.BindCommand(ViewModel, vm => vm.GenerateProgram, view => view.btnGenerate)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputStatusText, view => view.txtInputStatus.Text)
                    .DisposeWith(disposables);

                // Collapsed rather than Hidden, so the status line takes no layout space while
                // HasInputStatus is false.
                this.OneWayBind(ViewModel, vm => vm.HasInputStatus, view => view.txtInputStatus.Visibility,
                    has => has ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ResultsTitle, view => view.grpResults.Header)
                    .DisposeWith(disposables);

                // The group stays collapsed until HasResult is true, which also hides the
                // progress, measurement, accuracy and repeatability texts bound below.
                this.OneWayBind(ViewModel, vm => vm.HasResult, view => view.grpResults.Visibility,
                    has => has ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProgressTitle, view => view.hdrProgress.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProgressText, view => view.txtProgress.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.LatestMeasurementsTitle, view => view.hdrLatestMeasurements.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.LatestMeasurementsText, view => view.txtLatestMeasurements.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.DimensionalAccuracyTitle, view => view.hdrDimensionalAccuracy.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.DimensionalAccuracyText, view => view.txtDimensionalAccuracy.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.RepeatabilityTitle, view => view.hdrRepeatability.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.RepeatabilityText, view => view.txtRepeatability.Text)
                    .DisposeWith(disposables);
            });
        }

        private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The null check covers focus arriving before a view model is assigned; in that case
            // nothing is called.
            ViewModel?.LockKeys();
        }

        private void Field_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // WPF raises LostKeyboardFocus on the old element before GotKeyboardFocus on the new
            // one, so tabbing from cycle count to bore diameter calls UnlockKeys and then
            // LockKeys, with LockKeys as the last call.
            ViewModel?.UnlockKeys();
        }
    }
}
