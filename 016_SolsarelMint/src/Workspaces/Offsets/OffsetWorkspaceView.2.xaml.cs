/*
 * Binds the offsets workspace view to its view model while the view is active. Each child host
 * receives its sub-view-model from the workspace or from its machine controls. The read-only
 * banner shows the notice title and detail and appears only while there is a title.
 */
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Mint.Workspaces.Offsets
{
    public partial class OffsetWorkspaceView : OffsetWorkspaceViewBase
    {
        public OffsetWorkspaceView()
        {
            InitializeComponent();

            // Every binding is added to the activation's disposables, so a deactivated view stops
            // following the view model and rebinds on the next activation.
            this.WhenActivated(disposables =>
            {
                // Read-only banner: hidden while there is no title to show.
                this.OneWayBind(ViewModel, vm => vm.EditNoticeTitle, view => view.txtEditNoticeTitle.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.EditNoticeDetail, view => view.txtEditNoticeDetail.Text)
                    .DisposeWith(disposables);
                // The title also drives visibility: a null or empty title collapses editNotice.
                // For example, when both offset controllers are enabled the view model clears the
                // title to empty and the banner disappears.
                this.OneWayBind(ViewModel, vm => vm.EditNoticeTitle, view => view.editNotice.Visibility,
                        title => string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                // Bindings through MachineControlsVm follow the nested path, so the host updates
                // whenever the nested view-model property changes.
                this.OneWayBind(ViewModel, vm => vm.MachineControlsVm.CurrentCommandsVm, view => view.hostCC.ViewModel)
                    .DisposeWith(disposables);

                // Bind editors.
                this.OneWayBind(ViewModel, vm => vm.ToolOffsetsVm, view => view.toolView.ViewModel).DisposeWith(disposables);

                // Spindle override control.
                this.OneWayBind(ViewModel, vm => vm.MachineControlsVm.SpindleOverrideVm, view => view.hostSpindleControl.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.WorkOffsetsVm, view => view.workView.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.MachineControlsVm, view => view.hostMachControls.ViewModel).DisposeWith(disposables);

                // Tool-change actions.
                this.OneWayBind(ViewModel, vm => vm.MachineControlsVm.ToolChangerActionsVm, view => view.hostToolChangerActions.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.MachineControlsVm.MdiControlVm, view => view.hostMdiView.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.MachineControlsVm.ToolStatusVm, view => view.hostToolStatus.ViewModel).DisposeWith(disposables);
            });
        }
    }
}
