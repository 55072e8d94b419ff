/*
 * Connects the probe-level-surface wizard screen to its view model through ReactiveUI bindings
 * that are created each time the view is activated and released when it deactivates. Most bindings
 * flow one way, from the view model into headers, lists, images and result text. The probe target,
 * work offset and existing-origin checkbox are two-way, so the user's choices flow back into the
 * view model. Keyboard focus handlers lock keys on the view model while a field has focus and
 * unlock them when focus leaves.
 */
using Solsarel.Cnc.Cam.Wizards;
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    public partial class ProbeLevelSurfaceWizardView : ProbeLevelSurfaceWizardViewBase
    {
        public ProbeLevelSurfaceWizardView()
        {
            // Creates the named controls (grpInputs, cboProbeTarget and the rest) that every
            // binding expression below refers to.
            InitializeComponent();

            // Each binding is added to the disposables passed in here, which are disposed on
            // deactivation, so reactivating the view does not stack duplicate bindings.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, x => x.grpInputs.Header).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Title, x => x.txtTitle.Text).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeTargetTitle, x => x.hdrProbeTarget.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeTargets, x => x.cboProbeTarget.ItemsSource).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedProbeTarget, x => x.cboProbeTarget.SelectedItem).DisposeWith(disposables);
                // The same InputsEnabled flag gates every input control below, so one view model
                // property enables or disables the whole input form together.
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, x => x.cboProbeTarget.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.WorkOffsetTitle, x => x.hdrWorkOffset.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.WorkOffsets, x => x.cboWorkOffset.ItemsSource).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedWorkOffset, x => x.cboWorkOffset.SelectedItem).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, x => x.cboWorkOffset.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeWidthVm.Title, x => x.hdrProbeWidth.Text).DisposeWith(disposables);
                // The text box receives a nested view model rather than text, so input handling
                // for the probe width lives in that control and its view model.
                this.OneWayBind(ViewModel, vm => vm.ProbeWidthVm.UserInput, x => x.txtProbeWidth.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, x => x.txtProbeWidth.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.FinalRotaryOffsetVm.Title, x => x.hdrAngularOffset.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.FinalRotaryOffsetVm.UserInput, x => x.txtAngularOffset.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, x => x.txtAngularOffset.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ImagePath, x => x.imgWizard.Source).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.GenerateTitle, x => x.btnGenerate.Content).DisposeWith(disposables);
                // BindCommand runs GenerateProgram on click and also makes the button's enabled
                // state follow the command's ability to execute.
                this.BindCommand(ViewModel, vm => vm.GenerateProgram, x => x.btnGenerate).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.UseExistingOriginVm.Title, x => x.hdrUseCenterline.Text).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.UseExistingOriginVm.Value, x => x.chkUseCenterline.IsChecked).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, x => x.chkUseCenterline.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputStatusText, x => x.txtInputStatus.Text).DisposeWith(disposables);
                // Maps false to Collapsed rather than Hidden, so an empty status line takes up no
                // layout space.
                this.OneWayBind(ViewModel, vm => vm.HasInputStatus, x => x.txtInputStatus.Visibility, hasStatus => hasStatus ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ResultsTitle, x => x.grpResults.Header).DisposeWith(disposables);
                // The whole results group stays collapsed until HasResult is true, hiding the
                // correction angle header and text with it.
                this.OneWayBind(ViewModel, vm => vm.HasResult, x => x.grpResults.Visibility, hasResult => hasResult ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CorrectionAngleTitle, x => x.hdrCorrectionAngle.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CorrectionAngleText, x => x.txtCorrectionAngle.Text).DisposeWith(disposables);
            });
        }

        [SuppressMessage("Performance", "CA1822:Make member static", Justification = "<Pending>")]
        private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The null-conditional call does nothing if focus arrives before a ViewModel is
            // assigned; otherwise keys stay locked until the matching lost-focus handler unlocks
            // them.
            ViewModel?.LockKeys();
        }

        [SuppressMessage("Performance", "CA1822:Make member static", Justification = "<Pending>")]
        private void Field_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.UnlockKeys();
        }
    }
}
