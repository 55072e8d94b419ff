/*
 * Code-behind for the tilt head configuration view that binds view model properties and commands
 * to named XAML controls while the view is active. Each field pairs a header bound to the entry's
 * Title with an input or host control. Every binding is registered with the activation's
 * disposables, so all of them are torn down together on deactivation.
 */
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Core.Gui.Controls;
using Solsarel.Core.Numeric;
using Solsarel.Core.Numeric.Gui;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Cnc.Machine.Attachments.Gui.WPF
{
    public partial class TiltHeadConfigView : TiltHeadConfigViewBase
    {
        public TiltHeadConfigView()
        {
            // Must run first: it creates the named controls that the bindings below refer to.
            InitializeComponent();

            // The block runs on each activation; disposing on deactivation stops bindings from
            // piling up if the view is shown again.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.DescriptionVm.Value, view => view.grpAttachmentConfig.Header).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.IndexVm.Title, view => view.hdrIndex.Text).DisposeWith(disposables);
                // One-way only: the control receives whatever UserInput holds, and this binding
                // never writes back, so edits flow through that object rather than through this
                // binding.
                this.OneWayBind(ViewModel, vm => vm.IndexVm.UserInput, view => view.txtIndex.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ToolIndexVm.Title, view => view.hdrToolIndex.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ToolIndexVm.UserInput, view => view.txtToolIndex.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Joint1OffsetVm.Title, view => view.hdrJoint1Offset.Text).DisposeWith(disposables);
                // Joint 1 offset is a position, so its PositionVm goes into a host control rather
                // than a text input.
                this.OneWayBind(ViewModel, vm => vm.Joint1OffsetVm.PositionVm, view => view.hostJoint1Offset.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.MeasureTitle, view => view.btnMeasure.Content).DisposeWith(disposables);
                // BindCommand runs MeasureOffset on click and, by ReactiveUI's usual behaviour,
                // enables the button only while the command can execute.
                this.BindCommand(ViewModel, vm => vm.MeasureOffset, view => view.btnMeasure).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Joint2SOffsetVm.Title, view => view.hdrJoint2SOffset.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Joint2SOffsetVm.UserInput, view => view.txtJoint2SOffset.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Joint2AOffsetVm.Title, view => view.hdrJoint2AOffset.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Joint2AOffsetVm.UserInput, view => view.txtJoint2AOffset.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Joint2AlphaVm.Title, view => view.hdrJoint2Alpha.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Joint2AlphaVm.UserInput, view => view.txtJoint2Alpha.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.WPlasmaCutPositionVm.Title, view => view.hdrWPlasmaCutPosition.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.WPlasmaCutPositionVm.UserInput, view => view.txtWPlasmaCutPosition.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ToolPositionVm.Title, view => view.hdrToolPosition.Text).DisposeWith(disposables);
                // Like the joint 1 offset, the tool position is shown through a host control.
                this.OneWayBind(ViewModel, vm => vm.ToolPositionVm.PositionVm, view => view.hostToolPosition.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.AssignSettingsTitle, view => view.btnAssignSettings.Content).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.AssignSettings, view => view.btnAssignSettings).DisposeWith(disposables);
            });
        }
    }
}
