/*
 * Binds the machine information panel to its view model while the view is active. Each info item
 * supplies a Title for its header and a Value for its text box, all bound one way. These items are
 * the machine name, description, UUID, machine and control serials, control and Tint firmware, and
 * options. The edit button takes its caption from EditTitle and runs EditFlashConfiguration.
 * EditMemo fills its own text box. All bindings are released through the activation disposables
 * when the view deactivates.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;

using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui
{
	/// <summary>
	/// A non-generic base that closes ReactiveUserControl over MachineInfoVm, so the XAML can name
	/// the view's base class without generic type arguments.
	/// </summary>
	public class MachineInfoViewBase
		: ReactiveUserControl<MachineInfoVm>
	{ /*empty*/ }

	/// <summary>
	/// Interaction logic for MachineInfoView.xaml
	/// </summary>
	public partial class MachineInfoView
		: MachineInfoViewBase
	{
		public MachineInfoView()
		{
			InitializeComponent();

			this.WhenActivated(disposables =>
			{
				this.OneWayBind(this.ViewModel, vm => vm.MachineNameVm.Title, view => view.hdrMachineName.Text)
				    .DisposeWith(disposables);

				// Values bind one way, so text typed into these boxes is never written back to the
				// view model.
				this.OneWayBind(this.ViewModel, vm => vm.MachineNameVm.Value, view => view.txtMachineName.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.MachineDescriptionVm.Title, view => view.hdrMachineDescription.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.MachineDescriptionVm.Value, view => view.txtMachineDescription.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.UuidVm.Title, view => view.hdrUuid.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.UuidVm.Value, view => view.txtUuid.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.MachineSerialVm.Title, view => view.hdrMachSerial.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.MachineSerialVm.Value, view => view.txtMachSerial.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.ControlSerialVm.Title, view => view.hdrContSerial.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.ControlSerialVm.Value, view => view.txtContSerial.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.ControlFirmwareVm.Title, view => view.hdrContFirmware.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.ControlFirmwareVm.Value, view => view.txtContFirmware.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.TintFirmwareVm.Title, view => view.hdrTintFirmware.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.TintFirmwareVm.Value, view => view.txtTintFirmware.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.OptionsVm.Title, view => view.hdrOptions.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.OptionsVm.Value, view => view.txtOptions.Text)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.EditTitle, view => view.btnEditInfo.Content)
				    .DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.EditMemo, view => view.txtEditMemo.Text)
				    .DisposeWith(disposables);

        // BindCommand also drives the button's enabled state from the command's CanExecute.
        this.BindCommand(ViewModel, vm => vm.EditFlashConfiguration, view => view.btnEditInfo)
            .DisposeWith(disposables);
			});
		}
	}
}
