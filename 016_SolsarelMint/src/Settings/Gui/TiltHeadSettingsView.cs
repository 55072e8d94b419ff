/*
 * Declares the reactive base for the tilt head settings view. While active, it hands the view
 * model's tilt head config view model to the hosted control as its own ViewModel, one way.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui {
    public class TiltHeadSettingsViewBase : ReactiveUserControl<TiltHeadSettingsVm> { }

    public partial class TiltHeadSettingsView : TiltHeadSettingsViewBase {
        public TiltHeadSettingsView() {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable disposables) => {
                this.OneWayBind(
                    ViewModel,
                    vm => vm.TiltHeadConfigVm,
                    view => view.hostTiltHeadConfig.ViewModel)
                    .DisposeWith(disposables);
            });
        }
    }
}
