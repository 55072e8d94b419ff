/*
 * Shows the work-probe calibration wizard by binding its view model to named controls for as long
 * as the view is active. The view model supplies the title, the warnings for a missing probe or
 * attachment, the stylus and bore inputs, the reference position, the three action commands, the
 * program status and the result summary. Each input is enabled or disabled by a single
 * InputsEnabled flag. Keyboard focus on a field calls the view model's LockKeys, and losing focus
 * calls UnlockKeys.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards;

public partial class WorkProbeCalibrationWizardView : WorkProbeCalibrationWizardViewBase
{
  public WorkProbeCalibrationWizardView()
  {
    // Creates the named controls, such as txtTitle and btnMeasure, that the binding expressions
    // below refer to.
    this.InitializeComponent();

    // This block runs on each activation, and DisposeWith disposes every binding on deactivation,
    // so bindings do not pile up when the view is shown again.
    this.WhenActivated(disposables =>
    {
      this.OneWayBind(this.ViewModel, vm => vm.Title, v => v.txtTitle.Text).DisposeWith(disposables);
      // The warning is inverted: WorkProbeInstalled true gives Collapsed, and false makes the
      // no-probe text visible.
      this.OneWayBind(this.ViewModel, vm => vm.WorkProbeInstalled, v => v.txtNoProbe.Visibility,
        installed => installed ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.AttachmentResolved, v => v.txtNoAttachment.Visibility,
        resolved => resolved ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);

      // ---- "Stylus diameter" field ----
      this.OneWayBind(this.ViewModel, vm => vm.StylusDiameterVm.Title, v => v.hdrDiameter.Text)
        .DisposeWith(disposables);
      // Passes the field's UserInput object to the child control as its ViewModel instead of
      // binding plain text.
      this.OneWayBind(this.ViewModel, vm => vm.StylusDiameterVm.UserInput, v => v.txtDiameter.ViewModel)
        .DisposeWith(disposables);
      // The same InputsEnabled flag also gates the bore fields and the reference host below, so
      // they all enable and disable together.
      this.OneWayBind(this.ViewModel, vm => vm.InputsEnabled, v => v.txtDiameter.IsEnabled).DisposeWith(disposables);

      // ---- Bore fields ----
      this.OneWayBind(this.ViewModel, vm => vm.BoreDiameterVm.Title, v => v.hdrBoreDiameter.Text)
        .DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.BoreDiameterVm.UserInput, v => v.txtBoreDiameter.ViewModel)
        .DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.InputsEnabled, v => v.txtBoreDiameter.IsEnabled)
        .DisposeWith(disposables);

      this.OneWayBind(this.ViewModel, vm => vm.BoreDepthVm.Title, v => v.hdrBoreDepth.Text)
        .DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.BoreDepthVm.UserInput, v => v.txtBoreDepth.ViewModel)
        .DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.InputsEnabled, v => v.txtBoreDepth.IsEnabled).DisposeWith(disposables);

      this.OneWayBind(this.ViewModel, vm => vm.GaugeName, v => v.txtGauge.Text).DisposeWith(disposables);

      // ---- Reference position + commands ----
      this.OneWayBind(this.ViewModel, vm => vm.ReferencePositionVm.Title, v => v.hdrReference.Text)
        .DisposeWith(disposables);
      // Hands the reference position's PositionVm to a hosted child view as that view's model.
      this.OneWayBind(this.ViewModel, vm => vm.ReferencePositionVm.PositionVm, v => v.hostReference.ViewModel)
        .DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.InputsEnabled, v => v.hostReference.IsEnabled)
        .DisposeWith(disposables);

      this.OneWayBind(this.ViewModel, vm => vm.MeasureTitle, v => v.btnMeasure.Content).DisposeWith(disposables);
      // BindCommand links the button to the command, so clicking runs MeasurePosition.
      this.BindCommand(this.ViewModel, vm => vm.MeasurePosition, v => v.btnMeasure).DisposeWith(disposables);

      this.OneWayBind(this.ViewModel, vm => vm.SetReferenceTitle, v => v.btnSetReference.Content)
        .DisposeWith(disposables);
      this.BindCommand(this.ViewModel, vm => vm.SetReference, v => v.btnSetReference).DisposeWith(disposables);

      this.OneWayBind(this.ViewModel, vm => vm.GenerateTitle, v => v.btnGenerate.Content).DisposeWith(disposables);
      this.BindCommand(this.ViewModel, vm => vm.GenerateProgram, v => v.btnGenerate).DisposeWith(disposables);

      this.OneWayBind(this.ViewModel, vm => vm.ProgramStatusText, v => v.txtProgramStatus.Text)
        .DisposeWith(disposables);
      // When HasProgramStatus is false the status text is collapsed, so it takes no layout space.
      this.OneWayBind(this.ViewModel, vm => vm.HasProgramStatus, v => v.txtProgramStatus.Visibility,
        has => has ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

      // ---- Result summary ----
      this.OneWayBind(this.ViewModel, vm => vm.ResultsTitle, v => v.hdrResults.Text).DisposeWith(disposables);
      // The whole results panel stays collapsed until HasResult becomes true.
      this.OneWayBind(this.ViewModel, vm => vm.HasResult, v => v.resultsPanel.Visibility,
        has => has ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.ResultStatus, v => v.txtResultStatus.Text).DisposeWith(disposables);
      // ResultIsError true colours the status text OrangeRed; false colours it YellowGreen.
      this.OneWayBind(this.ViewModel, vm => vm.ResultIsError, v => v.txtResultStatus.Foreground,
        err => err ? System.Windows.Media.Brushes.OrangeRed : System.Windows.Media.Brushes.YellowGreen)
        .DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.ResultOffsetText, v => v.txtResultOffset.Text).DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.ResultRadiiText, v => v.txtResultRadii.Text).DisposeWith(disposables);
      this.OneWayBind(this.ViewModel, vm => vm.ResultDepthText, v => v.txtResultDepth.Text).DisposeWith(disposables);
    });
  }

  /// <summary>
  /// When a field gains keyboard focus this calls LockKeys; the null-conditional skips the call if
  /// no view model is set.
  /// </summary>
  private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) =>
    this.ViewModel?.LockKeys();

  /// <summary>
  /// The counterpart of the focus handler above: losing focus calls UnlockKeys.
  /// </summary>
  private void Field_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) =>
    this.ViewModel?.UnlockKeys();
}
