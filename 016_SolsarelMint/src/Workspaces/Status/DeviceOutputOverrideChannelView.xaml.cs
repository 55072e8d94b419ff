/*
 * Displays one device output override channel and lets the operator drive it. The view shows the
 * channel's names and emergency policy in text fields and mirrors the override-active, output and
 * saved-command flags into check boxes. It wires the force-on, force-off and release buttons to
 * the view model's commands, whose can-execute state also enables or disables each button. Every
 * binding is created on activation and disposed on deactivation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status {
    /// <summary>
    /// Gives the XAML a non-generic base type for the ReactiveUI user control typed to the channel
    /// view model.
    /// </summary>
    public class DeviceOutputOverrideChannelViewBase : ReactiveUserControl<DeviceOutputOverrideChannelVm> { }
    /// <summary>
    /// Interaction logic for DeviceOutputOverrideChannelView.xaml
    /// </summary>
    public partial class DeviceOutputOverrideChannelView : DeviceOutputOverrideChannelViewBase {
        public DeviceOutputOverrideChannelView() {
            InitializeComponent();
            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel,
                    vm => vm.DisplayName,
                    view => view.txtDisplayName.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.TechnicalName,
                    view => view.txtChannelName.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.EmergencyPolicy,
                    view => view.txtEmergencyPolicy.Text)
                    .DisposeWith(disposables);

                // These are one-way: the check boxes only display state from the view model, and
                // this view changes that state only through the three commands below.
                this.OneWayBind(ViewModel,
                    vm => vm.OverrideActive,
                    view => view.chkOverrideActive.IsChecked)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.Output,
                    view => view.chkOutput.IsChecked)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.SavedCommand,
                    view => view.chkSavedCommand.IsChecked)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.ForceOnCommand,
                    view => view.btnForceOn)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.ForceOffCommand,
                    view => view.btnForceOff)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.ReleaseCommand,
                    view => view.btnRelease)
                    .DisposeWith(disposables);
            });
        }
    }
}
