/*
 * Binds an axis configuration panel to its view model: a group header, four limit and trajectory
 * rows, and two action buttons. Each row takes its header text and its input child view model from
 * a nested view model, while its visibility comes from a flag on the parent. All bindings are
 * created on activation and disposed together on deactivation.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Axis.Gui.WPF
{
  public partial class AxisDynamicConfigView : AxisDynamicConfigViewBase
  {
    public AxisDynamicConfigView()
    {
      InitializeComponent();
      this.WhenActivated(disposables => {
        this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpConfig.Header)
          .DisposeWith(disposables);

        // Header and field share one flag, so a row's label and input always show or hide
        // together.
        this.OneWayBind(ViewModel, vm => vm.MaxLimitVisible, view => view.hdrMaxLimit.Visibility)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.MaxLimitVisible, view => view.txtMaxLimit.Visibility)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.MaxLimitVm.Title, view => view.hdrMaxLimit.Text)
          .DisposeWith(disposables);
        // The child control receives the nested input view model itself, not a plain value; the
        // binding follows the whole chain, so replacing MaxLimitVm also updates the field.
        this.OneWayBind(ViewModel, vm => vm.MaxLimitVm.UserInput, view => view.txtMaxLimit.ViewModel)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.MinLimitVm.Title, view => view.hdrMinLimit.Text)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.MinLimitVm.UserInput, view => view.txtMinLimit.ViewModel)
          .DisposeWith(disposables);

        // Minimum-limit rows follow the same pattern as the maximum ones, with their own
        // visibility flag.
        this.OneWayBind(ViewModel, vm => vm.MinLimitVisible, view => view.hdrMinLimit.Visibility)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.MinLimitVisible, view => view.txtMinLimit.Visibility)
          .DisposeWith(disposables);

        // One flag governs both the velocity and acceleration rows, so the trajectory parameters
        // appear only as a pair.
        this.OneWayBind(ViewModel, vm => vm.TrajectoryParamsVisible, view => view.hdrMaxVelocity.Visibility)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.TrajectoryParamsVisible, view => view.txtMaxVelocity.Visibility)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.TrajectoryParamsVisible, view => view.hdrMaxAcceleration.Visibility)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.TrajectoryParamsVisible, view => view.txtMaxAcceleration.Visibility)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.MaxAccelerationVm.Title, view => view.hdrMaxAcceleration.Text)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.MaxAccelerationVm.UserInput, view => view.txtMaxAcceleration.ViewModel)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.MaxVelocityVm.Title, view => view.hdrMaxVelocity.Text)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.MaxVelocityVm.UserInput, view => view.txtMaxVelocity.ViewModel)
          .DisposeWith(disposables);

        // Button caption and command are bound separately; BindCommand also ties the button's
        // enabled state to whether the command can execute.
        this.OneWayBind(ViewModel, vm => vm.AssignConfigTitle, view => view.btnSendConfig.Content)
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.AssignConfig, view => view.btnSendConfig)
          .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.AssignDefaultTitle, view => view.btnAssignDefaults.Content)
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.AssignDefault, view => view.btnAssignDefaults)
          .DisposeWith(disposables);
      });
    }
  }
}
