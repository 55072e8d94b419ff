/*
 * WPF view for the EtherCAT slave update. While the control is active, it binds its single button
 * to the view model's firmware write command and to the translated caption.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using System.Windows.Markup;
using Solsarel.Cnc.Gui.Machine;
using ReactiveUI;

namespace ControlUpdateTool.Control
{
    /// <summary>
    /// XAML cannot name a generic base type, so this empty class fixes ReactiveUserControl to
    /// EthercatUpdateVm.
    /// </summary>
    public class EthercatUpdateViewBase : ReactiveUserControl<EthercatUpdateVm>
    {
    }

    /// <summary>
    /// Interaction logic for EthercatUpdateView.xaml
    /// </summary>
    public partial class EthercatUpdateView : EthercatUpdateViewBase
    {
        public EthercatUpdateView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.BindCommand(ViewModel, vm => vm.WriteFirmware, view => view.btnWriteFirmware)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.WriteFirmwareTitle, view => view.btnWriteFirmware.Content).DisposeWith(disposables);
            });
        }
    }
}
