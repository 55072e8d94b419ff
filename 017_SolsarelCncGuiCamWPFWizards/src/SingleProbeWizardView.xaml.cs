/*
 * Connects the single-probe wizard's WPF controls to a SingleProbeWizardVm through ReactiveUI
 * bindings. The bindings are set up each time the view activates, and they are torn down when it
 * deactivates. Most bindings are one-way, from the view model's titles, lists and status values
 * into the controls. The three selections bind both ways. The run button is driven by the RunProbe
 * command, and the input and results areas are shown or hidden from boolean flags. Keyboard focus
 * handlers call the view model's LockKeys and UnlockKeys as focus enters and leaves a field.
 */
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
  /// <summary>
  /// Non-generic base so the XAML partial class can derive from a ReactiveUserControl typed to
  /// SingleProbeWizardVm.
  /// </summary>
  public class SingleProbeWizardViewBase : ReactiveUserControl<SingleProbeWizardVm>
  {
  }

  public partial class SingleProbeWizardView : SingleProbeWizardViewBase
  {
    public SingleProbeWizardView()
    {
      // Builds the XAML tree and assigns the named controls such as grpInputs and cboProbeTarget,
      // which every binding below refers to.
      this.InitializeComponent();

      // Each binding is added to the activation's disposables, so it is removed on deactivation
      // and does not pile up when the view activates again.
      this.WhenActivated(disposables =>
      {
        // The same Title feeds both the group header and the title text block.
        this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpInputs.Header)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.ProbeTargetTitle, view => view.hdrProbeTarget.Text)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.ProbeTargets, view => view.cboProbeTarget.ItemsSource)
          .DisposeWith(disposables);

        // A two-way binding, so picking an item writes SelectedProbeTarget and changing that
        // property moves the combo selection.
        this.Bind(ViewModel, vm => vm.SelectedProbeTarget, view => view.cboProbeTarget.SelectedItem)
          .DisposeWith(disposables);

        // The single InputsEnabled flag turns the combos, the axis list and both text inputs on or
        // off together.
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

        this.OneWayBind(ViewModel, vm => vm.AxisChoices, view => view.lstAxisChoices.ItemsSource)
          .DisposeWith(disposables);

        this.Bind(ViewModel, vm => vm.SelectedAxis, view => view.lstAxisChoices.SelectedItem)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.lstAxisChoices.IsEnabled)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.SearchDistanceVm.Title, view => view.hdrSearchDistance.Text)
          .DisposeWith(disposables);

        // Hands the nested input control the UserInput object itself, so editing and validation
        // happen in that control's own view model.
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

        this.OneWayBind(ViewModel, vm => vm.RunTitle, view => view.btnRun.Content)
          .DisposeWith(disposables);

        // Clicking runs RunProbe, and the button's enabled state follows whether the command can
        // execute.
        this.BindCommand(ViewModel, vm => vm.RunProbe, view => view.btnRun)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.RunStatusText, view => view.txtRunStatus.Text)
          .DisposeWith(disposables);

        // Collapsed, unlike Hidden, frees the layout space, so the status line takes no room until
        // HasRunStatus is true.
        this.OneWayBind(ViewModel, vm => vm.HasRunStatus, view => view.txtRunStatus.Visibility,
          hasStatus => hasStatus ? Visibility.Visible : Visibility.Collapsed)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.ResultsTitle, view => view.grpResults.Header)
          .DisposeWith(disposables);

        // The whole results group stays collapsed until HasResult becomes true.
        this.OneWayBind(ViewModel, vm => vm.HasResult, view => view.grpResults.Visibility,
          hasResult => hasResult ? Visibility.Visible : Visibility.Collapsed)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.ProbeResultTitle, view => view.hdrProbeResult.Text)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.ProbeResultText, view => view.txtProbeResult.Text)
          .DisposeWith(disposables);
      });
    }

    /// <summary>
    /// The null check covers focus changes before a ViewModel is assigned. LockKeys pairs with
    /// UnlockKeys in the lost-focus handler below.
    /// </summary>
    private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      ViewModel?.LockKeys();
    }

    private void Field_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      ViewModel?.UnlockKeys();
    }
  }
}
