/*
 * Ties the tube stabilizer view to its view model while it is active: the header text follows the
 * enable title one way, and the checkbox both reads and writes the enable value.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui
{
    public partial class TubeStabilizerSettingsView : TubeStabilizerSettingsViewBase
    {
        public TubeStabilizerSettingsView()
        {
            InitializeComponent();

            // Disposing the bindings on deactivation keeps them from piling up across activations.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.EnableVm.Title, view => view.hdrEnable.Text)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.EnableVm.Value, view => view.chkEnable.IsChecked)
                    .DisposeWith(disposables);
            });
        }
    }
}
