/*
 * Connects the control update view to its view model through ReactiveUI bindings made when the
 * view activates. Each button gets its command and its caption, the headers get their titles, and
 * the version box gets the version string. The firmware combo box lists the available firmware,
 * and its selection is bound both ways. Each binding is added to the activation's disposables, so
 * it is removed when the view deactivates.
 */
using Solsarel.Core.Gui.WPF;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ControlUpdateTool.Control
{
    /// <summary>
    /// Interaction logic for ControlUpdateView.xaml
    /// </summary>
    public partial class ControlUpdateView : ControlUpdateViewBase
    {
        public ControlUpdateView()
        {
            InitializeComponent();

            // The block runs on every activation, and the group is disposed on deactivation, so
            // bindings don't pile up across activations.
            this.WhenActivated(disposables =>
            {
                // Bindings here

                this.BindCommand(this.ViewModel, vm => vm.QueryVersion, view => view.btnQueryVersion)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.QueryCommandTitle, view => view.btnQueryVersion.Content)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, vm => vm.EditFlashConfiguration, view => view.btnEditFlashConfig)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.EditFlashTitle, view => view.btnEditFlashConfig.Content)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.ControlVersionTitle, view => view.hdrVersion.Text)
                    .DisposeWith(disposables);
                // The null-conditional makes a null ControlVersion show empty text instead of
                // throwing.
                this.OneWayBind(this.ViewModel, vm => vm.ControlVersion, view => view.txtVersion.Text, 
                                desc => desc?.VersionString)
                                .DisposeWith(disposables);


                this.BindCommand(this.ViewModel, vm => vm.WriteFirmware, view => view.btnWriteSelected)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.WriteFirmwareTitle, view => view.btnWriteSelected.Content)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.AvailableFirmware, view => view.cmbAvailable.ItemsSource)
                    .DisposeWith(disposables);
                // This is a two-way binding: choosing an item sets SelectedFirmwareVersion, and a
                // change in the model moves the selection.
                this.Bind(this.ViewModel, vm => vm.SelectedFirmwareVersion, view => view.cmbAvailable.SelectedItem)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.AvailableFirmwareTitle, view => view.hdrAvailable.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
