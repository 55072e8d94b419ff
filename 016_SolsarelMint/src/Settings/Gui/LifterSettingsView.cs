/*
 * Declares the reactive base for the lifter settings view. On each activation it feeds the view
 * model's lifter collection to the list as its items, and the binding is disposed when the view
 * deactivates.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;
using DynamicData;

using Solsarel.Core;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;

using Solsarel.Cnc.Machine.Lifter;
using Solsarel.Cnc.Machine.Lifter.Gui;
using Solsarel.Cnc.Interp.Gui;

namespace Solsarel.Mint.Settings.Gui {
    public class LifterSettingsViewBase : ReactiveUserControl<LifterSettingsVm> { }

    public partial class LifterSettingsView : LifterSettingsViewBase {
        public LifterSettingsView() {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable disposables) => {
                // One way only: the list shows whatever collection LifterVms currently holds and
                // never writes back.
                this.OneWayBind(
                    ViewModel,
                    vm => vm.LifterVms,
                    view => view.lstLifters.ItemsSource)
                    .DisposeWith(disposables);
            });
        }
    }
}
