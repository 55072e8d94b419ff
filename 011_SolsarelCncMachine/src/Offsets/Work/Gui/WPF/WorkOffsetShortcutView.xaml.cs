/*
 * Connects the work offset shortcut panel to its view model each time the view is activated. It
 * binds the titles, the attachment and offset choice lists, the per-axis zero buttons, the enabled
 * state, and the probe-zero and go-zero buttons with their commands. Every binding is added to the
 * activation's disposables, so it is torn down on deactivation and rebuilt on the next activation.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Offsets.Work.Gui.WPF;

/// <summary>
/// Non-generic base that fixes the view model type to WorkOffsetShortcutVm.
/// </summary>
public class WorkOffsetShortcutViewBase : ReactiveUserControl<WorkOffsetShortcutVm>;

public partial class WorkOffsetShortcutView {
  public WorkOffsetShortcutView() {
    InitializeComponent();
    this.WhenActivated(disposables => {
      this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpShortcut.Header)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.MeasureTitle, view => view.txtMeasureTitle.Text)
        .DisposeWith(disposables);
      
      this.OneWayBind(ViewModel, vm => vm.AvailableAttachmentNames, view => view.cmbAttachments.ItemsSource)
        .DisposeWith(disposables);
      // Two-way: picking an item in the combo box writes SelectedAttachmentName back to the view
      // model.
      this.Bind(ViewModel, vm => vm.SelectedAttachmentName, view => view.cmbAttachments.SelectedItem)
        .DisposeWith(disposables);
      
      this.OneWayBind(ViewModel, vm => vm.AvailableOffsetNames, view => view.cmbCoordinates.ItemsSource)
        .DisposeWith(disposables);
      this.Bind(ViewModel, vm => vm.SelectedOffsetName, view => view.cmbCoordinates.SelectedItem)
        .DisposeWith(disposables);

      this.OneWayBind(ViewModel, vm => vm.AxisZeroButtons, view => view.itemsAxes.ItemsSource)
        .DisposeWith(disposables);
      
      // Disabling the group box also disables every control inside it.
      this.OneWayBind(ViewModel, vm => vm.Enabled, view => view.grpShortcut.IsEnabled)
        .DisposeWith(disposables);
      
      this.OneWayBind(ViewModel, vm => vm.ProbeZeroTitle, view => view.btnProbeZero.Content)
        .DisposeWith(disposables);
      // BindCommand runs the command on click and ties the button's enabled state to the command's
      // CanExecute.
      this.BindCommand(ViewModel, vm => vm.ProbeZeroCommand, view => view.btnProbeZero)
        .DisposeWith(disposables);
      
      this.OneWayBind(ViewModel, vm => vm.GoZeroTitle, view => view.btnGoZero.Content)
        .DisposeWith(disposables);  
      this.BindCommand(ViewModel, vm => vm.GoZeroCommand, view => view.btnGoZero)
        .DisposeWith(disposables);
    });
  }
}
