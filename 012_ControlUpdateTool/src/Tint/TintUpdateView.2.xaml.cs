/*
 * Connects the TINT update view to its view model with ReactiveUI. Buttons run the version-query,
 * write and force-write commands, and text blocks show the titles and the current version. A combo
 * box lists the available firmware and selects one, and a nested host receives the gain view
 * model.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ControlUpdateTool.Tint
{
    /// <summary>
    /// Interaction logic for TintUpdateView.xaml
    /// </summary>
    public partial class TintUpdateView : TintUpdateViewBase
    {
        public TintUpdateView()
        {
            InitializeComponent();

            // Bindings are created on each activation and are disposed through disposables on
            // deactivation, so a reused view does not keep old subscriptions alive.
            this.WhenActivated(disposables => {
                // BindCommand assigns the command to the button, so WPF enables the button only
                // while the command can execute.
                this.BindCommand(this.ViewModel, vm => vm.QueryVersion, view => view.btnQueryVersion)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.QueryCommandTitle, view => view.btnQueryVersion.Content)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.TintVersionTitle, view => view.hdrVersion.Text)
                    .DisposeWith(disposables);
                // The converter shows only the descriptor's VersionString. A null version, as
                // before any query, leaves the text empty.
                this.OneWayBind(this.ViewModel, vm => vm.TintVersion, view => view.txtVersion.Text, desc => { return desc?.VersionString; })
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, vm => vm.WriteFirmware, view => view.btnWriteSelected)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.WriteFirmwareTitle, view => view.btnWriteSelected.Content)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, vm => vm.ForceWriteFirmware, view => view.btnForceWriteSelected)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.ForceWriteFirmwareTitle, view => view.btnForceWriteSelected.Content)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.AvailableFirmware, view => view.cmbAvailable.ItemsSource)
                    .DisposeWith(disposables);
                // Unlike the other bindings this one is two-way: picking an item writes
                // SelectedFirmwareVersion back to the view model, and changes from the view model
                // update the selection.
                this.Bind(this.ViewModel, vm => vm.SelectedFirmwareVersion, view => view.cmbAvailable.SelectedItem)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.AvailableFirmwareTitle, view => view.hdrAvailable.Text)
                    .DisposeWith(disposables);

                // Hands the gain view model to the hostGains child view, so gain display and
                // editing live in that view rather than here.
                this.OneWayBind(this.ViewModel, vm => vm.TintGainDescriptorVm, view => view.hostGains.ViewModel)
                    .DisposeWith(disposables);
            });
        }
    }
}
