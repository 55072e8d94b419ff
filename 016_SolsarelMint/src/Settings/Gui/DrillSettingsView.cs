/*
 * Binds the drill settings view to its view model while the view is active, showing the enable
 * option's title as header text and keeping the checkbox and the option's value in step.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui {
    public partial class DrillSettingsView : DrillSettingsViewBase {
        public DrillSettingsView() {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable disposables) => {

                this.OneWayBind(
                    ViewModel,
                    vm => vm.EnableVm.Title,
                    view => view.hdrEnable.Text)
                    .DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.EnableVm.Value,
                    view => view.chkEnable.IsChecked)
                    .DisposeWith(disposables);
            });
        }
    }
}
