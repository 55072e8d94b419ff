/*
 * Shows a rectangular tube probing wizard by connecting the controls declared in XAML to a view
 * model through ReactiveUI bindings. The bindings are made only while the view is active, and
 * every one is registered for disposal so they all end together on deactivation. Labels and
 * headers flow one way from the view model. The two dropdown selections and the checkbox flow both
 * ways, and each numeric field receives its own input object to edit. Two focus handlers tell the
 * view model when a field gains or loses keyboard focus.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using Solsarel.Cnc.Cam.Wizards;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    /// <summary>
    /// ProbeRectangularTubeWizardView.xaml 的互動邏輯
    /// </summary>
    public partial class ProbeRectangularTubeWizardView : ProbeRectangularTubeWizardViewBase
    {
        /// <summary>
        /// All wiring happens here, but inside the activation callback, so no binding exists until
        /// the view is first activated.
        /// </summary>
        public ProbeRectangularTubeWizardView()
        {
            // Must run first because it creates the named controls that every binding below refers
            // to.
            InitializeComponent();

            // ReactiveUI runs this block on each activation and disposes everything added to the
            // disposables on deactivation. Each binding therefore ends with DisposeWith so none of
            // them outlives the active period.
            this.WhenActivated(disposables =>
            {
                // The same Title feeds both the group header and the title text, so the two always
                // show the same wording.
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpInputs.Header)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeTargetTitle, view => view.hdrProbeTarget.Text)
                    .DisposeWith(disposables);

                // The list is bound before the two-way selection so the selected target already
                // belongs to the combo box's items when it is pushed in.
                this.OneWayBind(ViewModel, vm => vm.ProbeTargets, view => view.cboProbeTarget.ItemsSource)
                    .DisposeWith(disposables);

                // Two-way, so picking an entry writes back to SelectedProbeTarget, and changing it
                // in the view model moves the combo box.
                this.Bind(ViewModel, vm => vm.SelectedProbeTarget, view => view.cboProbeTarget.SelectedItem)
                    .DisposeWith(disposables);

                // InputsEnabled gates every input control in this view: both combo boxes, all
                // eight numeric fields and the checkbox. The two buttons are not on this list.
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboProbeTarget.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeGeometryStatusText, view => view.txtProbeGeometryStatus.Text)
                    .DisposeWith(disposables);

                // Collapsed rather than Hidden, so the status line takes no layout space when
                // HasProbeGeometryStatus is false.
                this.OneWayBind(ViewModel, vm => vm.HasProbeGeometryStatus, view => view.txtProbeGeometryStatus.Visibility,
                    hasStatus => hasStatus ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.WorkOffsetTitle, view => view.hdrWorkOffset.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.WorkOffsets, view => view.cboWorkOffset.ItemsSource)
                    .DisposeWith(disposables);

                // Same list-then-selection order as the probe target combo box.
                this.Bind(ViewModel, vm => vm.SelectedWorkOffset, view => view.cboWorkOffset.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboWorkOffset.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TubeWidthVm.Title, view => view.hdrTubeWidth.Text)
                    .DisposeWith(disposables);

                // Binds the input object itself into the field control's ViewModel, one way. The
                // field edits that object directly rather than writing a value back through this
                // binding.
                this.OneWayBind(ViewModel, vm => vm.TubeWidthVm.UserInput, view => view.txtTubeWidth.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtTubeWidth.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TubeHeightVm.Title, view => view.hdrTubeHeight.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TubeHeightVm.UserInput, view => view.txtTubeHeight.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtTubeHeight.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TubeCornerRadiusVm.Title, view => view.hdrCornerRadius.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TubeCornerRadiusVm.UserInput, view => view.txtCornerRadius.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtCornerRadius.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.FinalRotaryOffsetVm.Title, view => view.hdrAngularOffset.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.FinalRotaryOffsetVm.UserInput, view => view.txtAngularOffset.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtAngularOffset.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeMaxDiameterVm.Title, view => view.hdrProbeDiameter.Text)
                    .DisposeWith(disposables);

                // The header and the field are hidden by the same ShowProbeMaxDiameter flag. A
                // change to one of these two bindings needs the same change to the other, or a
                // label could show without its field.
                this.OneWayBind(ViewModel, vm => vm.ShowProbeMaxDiameter, view => view.hdrProbeDiameter.Visibility,
                    show => show ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeMaxDiameterVm.UserInput, view => view.txtProbeDiameter.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtProbeDiameter.IsEnabled)
                    .DisposeWith(disposables);

                // Matches the header's visibility binding above.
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

                this.OneWayBind(ViewModel, vm => vm.UseExistingOriginVm.Title, view => view.hdrUseCenterline.Text)
                    .DisposeWith(disposables);

                // Two-way into the nested Value, so ticking the box writes straight into
                // UseExistingOriginVm.
                this.Bind(ViewModel, vm => vm.UseExistingOriginVm.Value, view => view.chkUseCenterline.IsChecked)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.chkUseCenterline.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.GenerateTitle, view => view.btnGenerate.Content)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.PreviewResultTitle, view => view.btnPreviewResult.Content)
                    .DisposeWith(disposables);

                // The preview button is collapsed until IsPreviewResultAvailable is true. It is
                // not shown greyed out.
                this.OneWayBind(ViewModel, vm => vm.IsPreviewResultAvailable, view => view.btnPreviewResult.Visibility,
                    available => available ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // BindCommand runs the command on click. It also drives the button's enabled state
                // from the command's ability to execute, which is why these buttons are not bound
                // to InputsEnabled.
                this.BindCommand(ViewModel, vm => vm.GenerateProgram, view => view.btnGenerate)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.PreviewResult, view => view.btnPreviewResult)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Calls LockKeys when a field gains keyboard focus. It does nothing if no view model is
        /// set yet.
        /// </summary>
        private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.LockKeys();
        }

        /// <summary>
        /// Counterpart to the focus handler above. Calls UnlockKeys on focus loss, so every lock
        /// taken on entry is released when focus leaves the field.
        /// </summary>
        private void Field_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.UnlockKeys();
        }
    }
}
