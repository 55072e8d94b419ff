/*
 * Code-behind for the probe settings page that, while active, binds the view model's ProbeVms to
 * the lstProbes list and drops that binding on deactivation.
 */
using ReactiveUI;
using Solsarel.Cnc.Machine.Probing.Gui;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace Solsarel.Mint.Settings.Gui
{
    public class ProbeSettingsViewBase : ReactiveUserControl<ProbeSettingsVm> { }

    /// <summary>
    /// Interaction logic for ProbeSettingsView.xaml
    /// </summary>
    public partial class ProbeSettingsView : ProbeSettingsViewBase
    {
        public ProbeSettingsView()
        {
            InitializeComponent();

            // The binding is one-way: the list reads ProbeVms and never writes back.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(
                    ViewModel, vm => vm.ProbeVms,
                    view => view.lstProbes.ItemsSource
                )
                .DisposeWith(disposables);
            });
        }
    }
}
