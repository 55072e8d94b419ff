/*
 * Declares the reactive base for the tool changer settings view. While active, it passes the view
 * model's tool changer config view model to the hosted config control as its ViewModel, one way
 * only.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui {
    public class ToolChangerSettingsViewBase : ReactiveUserControl<ToolChangerSettingsVm> { }

    public partial class ToolChangerSettingsView : ToolChangerSettingsViewBase {
        public ToolChangerSettingsView() {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable disposables) => {
                this.OneWayBind(
                    ViewModel,
                    vm => vm.ToolChangerConfigVm,
                    view => view.hostChangerConfig.ViewModel)
                    .DisposeWith(disposables);
            });
        }
    }
}
