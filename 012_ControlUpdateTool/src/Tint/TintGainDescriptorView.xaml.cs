/*
 * Code-behind that, on activation, hands the two child gain-pair views their view models and binds
 * each of the four buttons to its command and translated caption. Every binding is disposed when
 * the view deactivates.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;


namespace ControlUpdateTool.Tint;

public class TintGainDescriptorViewBase : ReactiveUserControl<TintGainDescriptorVm> { }

/// <summary>
/// Interaction logic for TintGainDescriptorView.xaml
/// </summary>
public partial class TintGainDescriptorView : TintGainDescriptorViewBase
{
    public TintGainDescriptorView() : base()
    {
        // Creates the named controls such as vmFirmwareGains and btnQueryGains that the bindings
        // below refer to.
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // The child views get the same TintGainPairVm instances that the descriptor's gains
            // subscription updates.
            this.OneWayBind(ViewModel, vm => vm.FirmwareGainsVm, view => view.vmFirmwareGains.ViewModel).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.BackupGainsVm, view => view.vmBackupGains.ViewModel).DisposeWith(disposables);

            // BindCommand also ties the button's enabled state to the command's CanExecute, so the
            // EnabledObs and validity rules show up here.
            this.BindCommand(ViewModel, vm => vm.QueryGains, view => view.btnQueryGains).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.QueryGainsTitle, view => view.btnQueryGains.Content).DisposeWith(disposables);

            this.BindCommand(ViewModel, vm => vm.AssignFirmwareGains, view => view.btnAssignFirmwareGains).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AssignFirmwareGainsTitle, view => view.btnAssignFirmwareGains.Content).DisposeWith(disposables);

            this.BindCommand(ViewModel, vm => vm.RestoreBackupGains, view => view.btnRestoreFromBackup).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.RestoreBackupGainsTitle, view => view.btnRestoreFromBackup.Content).DisposeWith(disposables);

            this.BindCommand(ViewModel, vm => vm.AssignBackupGains, view => view.btnAssignBackupGains).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AssignBackupGainsTitle, view => view.btnAssignBackupGains.Content).DisposeWith(disposables);
        });
    }
}
