/*
 * Wires the debug view's named controls to its view model each time the view is activated. Six
 * value fields each show a sub-view-model's Title in a header and hand its UserInput to a nested
 * control. Three flags each show Title and Value through header text and a checkbox. Two buttons
 * run the start and stop log commands. Every binding is registered with the activation
 * disposables, so all of them are torn down together on deactivation.
 */
using System.Reactive.Disposables;

using Solsarel.Cnc.Plasma.Gui.WPF;
using Solsarel.Core.Gui.Controls.WPF;

using ReactiveUI;

namespace Solsarel.Cnc.Plasma.Gui.WPF {

    /// <summary>
    /// Interaction logic for PlasmaThcDebugView.xaml
    /// </summary>
    public partial class PlasmaThcDebugView : PlasmaThcDebugViewBase {

        /// <summary>
        /// InitializeComponent creates the named elements that the activation bindings read, so it
        /// has to run before any activation can occur.
        /// </summary>
        public PlasmaThcDebugView() {
            InitializeComponent();

            // The block runs again on each activation after the previous bindings were disposed,
            // so subscriptions do not pile up across activations.
            this.WhenActivated(disposables => {

                this.OneWayBind(ViewModel, vm => vm.ThcCaseVm.Title, view => view.hdrThcCase.Text)
                    .DisposeWith(disposables);
                // The nested control receives the UserInput object itself as its ViewModel; this
                // view never reads or writes the value inside it.
                this.OneWayBind(ViewModel, vm => vm.ThcCaseVm.UserInput, view => view.txtThcCase.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ArcVoltageVm.Title, view => view.hdrArcVoltage.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ArcVoltageVm.UserInput, view => view.txtArcVoltage.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ArcVoltageSlopeVm.Title, view => view.hdrArcVoltageSlope.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ArcVoltageSlopeVm.UserInput, view => view.txtArcVoltageSlope.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PierceVoltageVm.Title, view => view.hdrPierceVoltage.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PierceVoltageVm.UserInput, view => view.txtPierceVoltage.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.RequestedArcVoltageVm.Title, view => view.hdrRequestedArcVoltage.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.RequestedArcVoltageVm.UserInput, view => view.txtRequestedArcVoltage.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.EdgeLockoutVm.Title, view => view.hdrEdgeLockout.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.EdgeLockoutVm.UserInput, view => view.txtEdgeLockout.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.EnabledVm.Title, view => view.hdrEnabled.Text)
                    .DisposeWith(disposables);
                // The binding is one-way, so a click on the checkbox does not write back to Value
                // through this binding.
                this.OneWayBind(ViewModel, vm => vm.EnabledVm.Value, view => view.chkEnabled.IsChecked)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.TorchOnVm.Title, view => view.hdrTorchOn.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.TorchOnVm.Value, view => view.chkTorchOn.IsChecked)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ArcOkVm.Title, view => view.hdrArcOk.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ArcOkVm.Value, view => view.chkArcOk.IsChecked)
                    .DisposeWith(disposables);

                // The button runs the command when clicked, and its enabled state follows the
                // command's CanExecute. Note that btnEndLog is paired with StopLogCommand.
                this.BindCommand(ViewModel, vm => vm.StartLogCommand, view => view.btnStartLog)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.StopLogCommand, view => view.btnEndLog)
                    .DisposeWith(disposables);
            });
        }
    }
}
