/*
 * A WPF view for a round-tube probing wizard, built on ReactiveUI. When the view is activated, it
 * binds view model state to named controls: titles, input fields, combo boxes, a checkbox, an
 * image and two command buttons. The bindings are collected into one disposable group, so they
 * live only while the view is active. Two keyboard-focus handlers tell the view model to lock keys
 * while a field has focus and unlock them when it leaves.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    /// <summary>
    /// ProbeRoundTubeWizardView.xaml の相互作用ロジック
    /// </summary>
    public partial class ProbeRoundTubeWizardView : ProbeRoundTubeWizardViewBase
    {
        /// <summary>
        /// コンストラクター
        /// </summary>
        public ProbeRoundTubeWizardView()
        {
            // InitializeComponent creates the named controls (grpInputs, cboProbeTarget and the
            // others), so it has to run before the bindings below refer to them.
            InitializeComponent();
            // The lambda runs on each activation, and everything added to disposables is disposed
            // on deactivation. Without DisposeWith, each reactivation would stack a second set of
            // bindings on the same controls.
            this.WhenActivated(disposables =>
            {
                // Title feeds two controls, the group header here and txtTitle just below, so both
                // always show the same text.
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpInputs.Header)
                    .DisposeWith(disposables);
                    
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeTargetTitle, view => view.hdrProbeTarget.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeTargets, view => view.cboProbeTarget.ItemsSource)
                    .DisposeWith(disposables);
                // A two-way binding: picking an item in the combo writes SelectedProbeTarget, and
                // setting SelectedProbeTarget in the view model moves the combo selection.
                this.Bind(ViewModel, vm => vm.SelectedProbeTarget, view => view.cboProbeTarget.SelectedItem)
                    .DisposeWith(disposables);
                // Every input control, including the checkbox, reads the same InputsEnabled flag,
                // so one false value disables the whole form at once.
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboProbeTarget.IsEnabled)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeGeometryStatusText, view => view.txtProbeGeometryStatus.Text)
                    .DisposeWith(disposables);
                // The converter maps true to Visible and false to Collapsed. Collapsed, unlike
                // Hidden, also frees the status line's layout space.
                this.OneWayBind(ViewModel, vm => vm.HasProbeGeometryStatus, view => view.txtProbeGeometryStatus.Visibility,
                        hasStatus => hasStatus ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.WorkOffsetTitle, view => view.hdrWorkOffset.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.WorkOffsets, view => view.cboWorkOffset.ItemsSource)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedWorkOffset, view => view.cboWorkOffset.SelectedItem)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboWorkOffset.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TubeDiameterVm.Title, view => view.hdrTubeDiameter.Text)
                    .DisposeWith(disposables);
                // The numeric field is a nested reactive control whose own ViewModel is set to the
                // UserInput object. Edits go through that child view model, not through a two-way
                // binding here.
                this.OneWayBind(ViewModel, vm => vm.TubeDiameterVm.UserInput, view => view.txtTubeDiameter.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtTubeDiameter.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeMaxDiameterVm.Title, view => view.hdrProbeDiameter.Text)
                    .DisposeWith(disposables);
                // ShowProbeMaxDiameter drives the header here and the text box below. Each needs
                // its own binding, or a false value would still leave one of them on screen.
                this.OneWayBind(ViewModel, vm => vm.ShowProbeMaxDiameter, view => view.hdrProbeDiameter.Visibility,
                    show => show ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeMaxDiameterVm.UserInput, view => view.txtProbeDiameter.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtProbeDiameter.IsEnabled)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ShowProbeMaxDiameter, view => view.txtProbeDiameter.Visibility,
                    show => show ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeMaxDepthVm.Title, view => view.hdrProbeDepth.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeMaxDepthVm.UserInput, view => view.txtProbeDepth.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtProbeDepth.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeStationCountVm.Title, view => view.hdrProbeStationCount.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeStationCountVm.UserInput, view => view.txtProbeStationCount.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtProbeStationCount.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeStationSpacingVm.Title, view => view.hdrProbeStationSpacing.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeStationSpacingVm.UserInput, view => view.txtProbeStationSpacing.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtProbeStationSpacing.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeToStabilizerDistanceVm.Title, view => view.hdrProbeToStabilizerDistance.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeToStabilizerDistanceVm.UserInput, view => view.txtProbeToStabilizerDistance.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtProbeToStabilizerDistance.IsEnabled)
                    .DisposeWith(disposables);

                // The wizard picture follows ImagePath, so changing the path in the view model
                // swaps the image.
                this.OneWayBind(ViewModel, vm => vm.ImagePath, view => view.imgWizard.Source)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.GenerateTitle, view => view.btnGenerate.Content)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PreviewResultTitle, view => view.btnPreviewResult.Content)
                    .DisposeWith(disposables);
                // The preview button stays collapsed until IsPreviewResultAvailable becomes true.
                this.OneWayBind(ViewModel, vm => vm.IsPreviewResultAvailable, view => view.btnPreviewResult.Visibility,
                        available => available ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.UseExistingOriginVm.Title, view => view.hdrUseCenterline.Text)
                    .DisposeWith(disposables);
                // A two-way binding: checking or clearing the box writes UseExistingOriginVm.Value
                // back to the view model.
                this.Bind(ViewModel, vm => vm.UseExistingOriginVm.Value, view => view.chkUseCenterline.IsChecked)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.chkUseCenterline.IsEnabled)
                    .DisposeWith(disposables);

                // BindCommand connects the button click to the command. The button's enabled state
                // then follows the command's CanExecute, on top of any other enabling.
                this.BindCommand(ViewModel, vm => vm.GenerateProgram, view => view.btnGenerate)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.PreviewResult, view => view.btnPreviewResult)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// The ?. operator skips the call while no ViewModel is assigned. When focus moves from one
        /// field to another, WPF raises LostKeyboardFocus on the old field before GotKeyboardFocus
        /// on the new one. So the unlock is at once followed by a lock, and keys stay locked until
        /// focus leaves all fields.
        /// </summary>
        private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.LockKeys();
        }

        /// <summary>
        /// This pairs with Field_GotKeyboardFocus. Each UnlockKeys call matches the LockKeys call
        /// made when the same field gained focus.
        /// </summary>
        private void Field_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.UnlockKeys();
        }
    }
}
