/*
 * Connects a WPF user control to the axis-center probing wizard's view model by creating
 * ReactiveUI bindings each time the view is activated. The constructor loads the markup and
 * registers one activation block. That block binds section titles, combo box lists and selections,
 * numeric input sub-view-models, the checkbox, the generate command, the status line and the
 * results panel, and adds every binding to the activation's disposables. A single InputsEnabled
 * flag drives the enabled state of every input control. Two keyboard-focus handlers call LockKeys
 * and UnlockKeys on the view model.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards;

/// <summary>
/// XAML cannot use a generic type as a root element's base, so this empty concrete subclass closes
/// the generic ReactiveUserControl over the wizard view model for the partial class below.
/// </summary>
public class ProbeAxisCenterWizardViewBase : ReactiveUserControl<ProbeAxisCenterWizardVm> { }

public partial class ProbeAxisCenterWizardView : ProbeAxisCenterWizardViewBase
{
    public ProbeAxisCenterWizardView()
    {
        // The named controls used in the bindings, such as grpInputs and cboAxis, are created by
        // this markup load, so it has to come before any binding touches them.
        InitializeComponent();

        // The block runs on every activation, and the disposables are disposed on deactivation.
        // Registering each binding with DisposeWith therefore stops bindings from piling up when
        // the view is shown again.
        this.WhenActivated(disposables =>
        {
            // The same Title feeds both the input group header and the standalone title text.
            this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpInputs.Header)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ProbeTargetTitle, view => view.hdrProbeTarget.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ProbeTargets, view => view.cboProbeTarget.ItemsSource)
                .DisposeWith(disposables);
            // Bind is two-way, so picking an entry writes SelectedProbeTarget back, and setting it
            // in the view model changes the selection. The list itself comes from the one-way
            // ItemsSource binding just above.
            this.Bind(ViewModel, vm => vm.SelectedProbeTarget, view => view.cboProbeTarget.SelectedItem)
                .DisposeWith(disposables);
            // Every input control repeats this binding, so setting InputsEnabled to false locks
            // the whole form at once.
            this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboProbeTarget.IsEnabled)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.WorkOffsetTitle, view => view.hdrWorkOffset.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.WorkOffsets, view => view.cboWorkOffset.ItemsSource)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.SelectedWorkOffset, view => view.cboWorkOffset.SelectedItem)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboWorkOffset.IsEnabled)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.AxisTitle, view => view.hdrAxis.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AxisChoices, view => view.cboAxis.ItemsSource)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.SelectedAxis, view => view.cboAxis.SelectedItem)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboAxis.IsEnabled)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.SpanVm.Title, view => view.hdrSpan.Text).DisposeWith(disposables);
            // Rather than binding text, this hands the whole UserInput object to the nested
            // control's ViewModel property. Editing of the value is then handled through that
            // object instead of in this view.
            this.OneWayBind(ViewModel, vm => vm.SpanVm.UserInput, view => view.txtSpan.ViewModel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtSpan.IsEnabled).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.SearchDistanceVm.Title, view => view.hdrSearchDistance.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SearchDistanceVm.UserInput, view => view.txtSearchDistance.ViewModel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtSearchDistance.IsEnabled)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ClearanceVm.Title, view => view.hdrClearance.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ClearanceVm.UserInput, view => view.txtClearance.ViewModel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtClearance.IsEnabled)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ZClearanceVm.Title, view => view.hdrZClearance.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ZClearanceVm.UserInput, view => view.txtZClearance.ViewModel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtZClearance.IsEnabled)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ZProbeHeightVm.Title, view => view.hdrZProbeHeight.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ZProbeHeightVm.UserInput, view => view.txtZProbeHeight.ViewModel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtZProbeHeight.IsEnabled)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.UpdateWorkOffsetVm.Title, view => view.hdrUpdateWorkOffset.Text)
                .DisposeWith(disposables);
            // The checkbox is bound two-way to the sub-view-model's Value, so toggling it updates
            // the view model directly.
            this.Bind(ViewModel, vm => vm.UpdateWorkOffsetVm.Value, view => view.chkUpdateWorkOffset.IsChecked)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.chkUpdateWorkOffset.IsEnabled)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.GenerateTitle, view => view.btnGenerate.Content)
                .DisposeWith(disposables);
            // BindCommand makes a click on the button run GenerateProgram. The command's ability
            // to execute also sets whether the button is enabled, which is separate from
            // InputsEnabled.
            this.BindCommand(ViewModel, vm => vm.GenerateProgram, view => view.btnGenerate).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.InputStatusText, view => view.txtInputStatus.Text)
                .DisposeWith(disposables);
            // Collapsed rather than Hidden makes the status line take no layout space while there
            // is nothing to report.
            this.OneWayBind(ViewModel, vm => vm.HasInputStatus, view => view.txtInputStatus.Visibility,
                hasStatus => hasStatus ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ResultsTitle, view => view.grpResults.Header)
                .DisposeWith(disposables);
            // The whole results group stays collapsed until the view model reports a result, so
            // the center, span, error and surface fields below only appear together.
            this.OneWayBind(ViewModel, vm => vm.HasResult, view => view.grpResults.Visibility,
                hasResult => hasResult ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.CenterTitle, view => view.hdrCenter.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.CenterText, view => view.txtCenter.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.MeasuredSpanTitle, view => view.hdrMeasuredSpan.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.MeasuredSpanText, view => view.txtMeasuredSpan.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.CenterErrorTitle, view => view.hdrCenterError.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.CenterErrorText, view => view.txtCenterError.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SurfaceTitle, view => view.hdrSurface.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SurfaceText, view => view.txtSurface.Text).DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Gaining focus in an input field tells the view model to lock keys, and losing focus unlocks
    /// them. The null-conditional call skips this when no view model is attached yet.
    /// </summary>
    private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => ViewModel?.LockKeys();

    private void Field_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => ViewModel?.UnlockKeys();
}
