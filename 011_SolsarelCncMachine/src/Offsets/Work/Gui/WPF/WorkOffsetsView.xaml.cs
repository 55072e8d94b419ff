/*
 * Shows the work offsets in a data grid whose columns are built in code once a view model exists.
 * The columns are an index column, numeric X, Y and Z columns, and A, B, C and W columns only for
 * axes set in the view model's ActiveAxes mask. A NumericDataGridController adds the numeric
 * columns and calls the view model's LockKeys and UnlockKeys through its acquire and release
 * callbacks. On activation the columns are built first, then the title, rows and two-way selected
 * row are bound.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using System.Windows.Data;
using Solsarel.Core.Gui.Controls.WPF;
using ReactiveUI;
using AxesMask = Solsarel.Cnc.Machine.Pose.AxisPresenceFlags;

namespace Solsarel.Cnc.Machine.Offsets.Work.Gui.WPF;

public class WorkOffsetsViewBase : ReactiveUserControl<WorkOffsetsVm>;

public partial class WorkOffsetsView : WorkOffsetsViewBase {
  /// <summary>
  /// Set once the columns exist, so a later activation does not add duplicate columns to the grid.
  /// </summary>
  private bool bindingsCreated_;
  private readonly NumericDataGridController numericGrid_;

  public WorkOffsetsView() {
    InitializeComponent();
    // The callbacks use ViewModel?. because the view model can be null whenever the controller
    // invokes them.
    numericGrid_ = new NumericDataGridController(
        grid: gridWorkOffsets,
        acquireKeysAction: () => ViewModel?.LockKeys(),
        releaseKeysAction: () => ViewModel?.UnlockKeys());
      
    this.WhenActivated(disposables => {
      BuildGridBindings();
      this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpWorkOffsets.Header)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.EditableVms, view => view.gridWorkOffsets.ItemsSource)
        .DisposeWith(disposables);
      this.Bind(ViewModel, vm => vm.SelectedOffsetVm, view => view.gridWorkOffsets.SelectedValue)
        .DisposeWith(disposables);
    });
  }

  private void BuildGridBindings() {
    // With no view model there is nothing to build yet, and the flag stays false so that a later
    // activation with a view model builds the columns.
    if (ViewModel == null) {
      bindingsCreated_ = false;
      return;
    }
    
    if (bindingsCreated_) {
      return;
    }
    bindingsCreated_ = true;

    // The header is copied from IndexTitle once, so later changes to IndexTitle do not update it.
    gridWorkOffsets.Columns.Add(
        new DataGridTextColumn { 
            Header = ViewModel?.IndexTitle,
            Binding = new Binding("WorkCoordinateVm") { Mode = BindingMode.OneWay }
        });
    // Each numeric column gets a header, a binding path string and a lambda to the same property,
    // and the path and lambda must name the same member.
    numericGrid_.AddColumn<WorkOffsetVm>("X", 
        "OffsetVm.PositionVm.XVm.UserInput", 
        vm => vm.OffsetVm.PositionVm.XVm.UserInput);
    numericGrid_.AddColumn<WorkOffsetVm>("Y",
        "OffsetVm.PositionVm.YVm.UserInput", 
        vm => vm.OffsetVm.PositionVm.YVm.UserInput);
    numericGrid_.AddColumn<WorkOffsetVm>("Z", 
        "OffsetVm.PositionVm.ZVm.UserInput", 
        vm => vm.OffsetVm.PositionVm.ZVm.UserInput);
    // The order of these mask checks fixes the column order: for a mask with A and C set but not
    // B, the columns are X, Y, Z, A, C.
    if ((ViewModel.ActiveAxes & AxesMask.A) != 0) {
      numericGrid_.AddColumn<WorkOffsetVm>("A", 
          "OffsetVm.PositionVm.AVm.UserInput", 
          vm => vm.OffsetVm.PositionVm.AVm.UserInput);
    }
    if ((ViewModel.ActiveAxes & AxesMask.B) != 0) {
      numericGrid_.AddColumn<WorkOffsetVm>("B", 
          "OffsetVm.PositionVm.BVm.UserInput", 
          vm => vm.OffsetVm.PositionVm.BVm.UserInput);
    }
    if ((ViewModel.ActiveAxes & AxesMask.C) != 0) {
      numericGrid_.AddColumn<WorkOffsetVm>("C", 
          "OffsetVm.PositionVm.CVm.UserInput", 
          vm => vm.OffsetVm.PositionVm.CVm.UserInput);
    }
    if ((ViewModel.ActiveAxes & AxesMask.W) != 0) {
      numericGrid_.AddColumn<WorkOffsetVm>("W", 
          "OffsetVm.PositionVm.WVm.UserInput", 
          vm => vm.OffsetVm.PositionVm.WVm.UserInput);
    }
  }
}
