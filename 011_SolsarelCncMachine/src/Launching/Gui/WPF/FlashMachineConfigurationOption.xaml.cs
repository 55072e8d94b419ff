/*
 * Shows a key/value pair editor. Two header labels show the titles of the view model's KeyVm and
 * ValueVm, and two text boxes edit their values. The bindings are made each time the control is
 * activated and are disposed when it deactivates.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Solsarel.Cnc.Machine.Launching.Gui.WPF
{
    /// <summary>
    /// Fixes the generic ReactiveUserControl to this view model type, so the partial view class
    /// below can derive from a non-generic base.
    /// </summary>
    public class FlashMachineConfigurationOptionViewBase : ReactiveUserControl<FlashMachineConfigurationOptionVm> { }
    /// <summary>
    /// Interaction logic for FlashMachineConfigurationOption.xaml
    /// </summary>
    public partial class FlashMachineConfigurationOptionView : FlashMachineConfigurationOptionViewBase, IComponentConnector
    {
        public FlashMachineConfigurationOptionView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.KeyVm.Title, view => view.hdrKey.Text).DisposeWith(disposables);
                // This is two-way, so typing in txtKey writes back to KeyVm.Value. The header
                // above it is only read from the view model.
                this.Bind(ViewModel, vm => vm.KeyVm.Value, view => view.txtKey.Text).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ValueVm.Title, view => view.hdrValue.Text).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.ValueVm.Value, view => view.txtValue.Text).DisposeWith(disposables);
            });
        }
    }
}
