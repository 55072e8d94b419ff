/*
 * Hosts the jog key map editor, passing the config view model's JogKeyMapVm to the embedded map
 * view while this view is activated.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

/// <summary>
/// Interaction logic for KeyJogConfigView.xaml
/// </summary>

public class KeyJogConfigViewBase : ReactiveUserControl<KeyJogConfigVm>;

public partial class KeyJogConfigView : KeyJogConfigViewBase
{
    public KeyJogConfigView()
    {
        InitializeComponent();

        this.WhenActivated(
            disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.JogKeyMapVm, view => view.hostKeyMap.ViewModel)
                    .DisposeWith(disposables);
            });
    }
}
