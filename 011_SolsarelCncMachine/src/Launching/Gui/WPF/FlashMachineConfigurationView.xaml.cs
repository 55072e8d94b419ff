/*
 * Shows a machine configuration view model in a WPF form for flashing a machine configuration,
 * using ReactiveUI bindings. Every binding is created when the view activates and is disposed on
 * deactivation through the shared disposables bag. Titles, the UUID and the list sources flow one
 * way from the view model to the controls. The two serial numbers and the combo and list
 * selections are bound both ways, so user edits reach the view model. The buttons are wired to the
 * view model's commands.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Cnc.Machine.Launching.Gui.WPF
{
    /// <summary>
    /// Gives the partial class below a non-generic base, so XAML can name it as the root element's
    /// type.
    /// </summary>
    public class FlashMachineConfigurationViewBase : ReactiveUserControl<FlashMachineConfigVm>
    {
    }
    
    /// <summary>
    /// Interaction logic for FlashMachineConfigurationView.xaml
    /// </summary>
    public partial class FlashMachineConfigurationView : FlashMachineConfigurationViewBase
    {
        public FlashMachineConfigurationView()
        {
            // Creates the named controls (hdrUuid, txtUuid and the others) from the XAML, which
            // every binding below refers to.
            InitializeComponent();
            
            // Runs on each activation, so ViewModel is set by then and the bindings can attach to
            // it.
            this.WhenActivated(disposables =>
            {
                // The nested path vm.UuidVm.Title is observed link by link, so replacing UuidVm
                // also refreshes the header.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.UuidVm.Title,
                        view => view.hdrUuid.Text)
                    .DisposeWith(disposables);
                // The UUID is display-only here: one-way binding sends nothing typed into txtUuid
                // back to the view model.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.UuidVm.Value,
                        view => view.txtUuid.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.MachineSerialVm.Title,
                        view => view.hdrMachSerial.Text)
                    .DisposeWith(disposables);
                // Two-way binding, so a serial number typed by the user is written back into
                // MachineSerialVm.Value.
                this.Bind(
                        ViewModel,
                        vm => vm.MachineSerialVm.Value,
                        view => view.txtMachSerial.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.ControlSerialVm.Title,
                        view => view.hdrContSerial.Text)
                    .DisposeWith(disposables);
                // Two-way, like the machine serial, so edits reach ControlSerialVm.Value.
                this.Bind(
                        ViewModel,
                        vm => vm.ControlSerialVm.Value,
                        view => view.txtContSerial.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.MachineTypeTitle,
                        view => view.hdrType.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.AvailableMachineTypes,
                        view => view.cmbType.ItemsSource)
                    .DisposeWith(disposables);
                
                // Two-way, so picking a type in the combo box sets SelectedMachineType, and a
                // value set in code selects that entry.
                this.Bind(
                        ViewModel,
                        vm => vm.SelectedMachineType,
                        view => view.cmbType.SelectedItem)
                    .DisposeWith(disposables);
                
                this.OneWayBind(
                        ViewModel,
                        vm => vm.BaselineTitle,
                        view => view.hdrBaseline.Text)
                    .DisposeWith(disposables);

                // The baseline groups are only shown, and no selection is bound back.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.BaselineGroups,
                        view => view.lstBaseline.ItemsSource)
                    .DisposeWith(disposables);
                
                this.OneWayBind(
                        ViewModel,
                        vm => vm.OptionsTitle,
                        view => view.hdrOptions.Text)
                    .DisposeWith(disposables);

                // Installed options are display-only, and no selection is bound back.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.InstalledOptions,
                        view => view.lstInstalled.ItemsSource)
                    .DisposeWith(disposables);
                
                this.OneWayBind(
                        ViewModel,
                        vm => vm.AddableOptions,
                        view => view.cmbAddOption.ItemsSource)
                    .DisposeWith(disposables);
                
                // Two-way, so the combo box choice is kept in SelectedAddable for the view model
                // to use.
                this.Bind(
                        ViewModel,
                        vm => vm.SelectedAddable,
                        view => view.cmbAddOption.SelectedItem)
                    .DisposeWith(disposables);
                
                // BindCommand sets the button's Command, so the button's enabled state follows the
                // command's CanExecute.
                this.BindCommand(
                        ViewModel,
                        vm => vm.AddOption,
                        view => view.btnAddOption)
                    .DisposeWith(disposables);
                
                this.OneWayBind(
                        ViewModel,
                        vm => vm.AdvancedTitle,
                        view => view.hdrAdvanced.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.Advanced,
                        view => view.lstAdvanced.ItemsSource)
                    .DisposeWith(disposables);

                // Two-way, so the row picked in lstAdvanced is kept in SelectedAdvanced for the
                // view model.
                this.Bind(
                        ViewModel,
                        vm => vm.SelectedAdvanced,
                        view => view.lstAdvanced.SelectedItem)
                    .DisposeWith(disposables);
                
                this.BindCommand(
                        ViewModel,
                        vm => vm.AddAdvanced,
                        view => view.btnAddAdv)
                    .DisposeWith(disposables);
                
                // Enabled state of the delete button follows DeleteAdvanced's CanExecute.
                this.BindCommand(
                        ViewModel,
                        vm => vm.DeleteAdvanced,
                        view => view.btnDelAdv)
                    .DisposeWith(disposables);
            });
        }
    }
}
