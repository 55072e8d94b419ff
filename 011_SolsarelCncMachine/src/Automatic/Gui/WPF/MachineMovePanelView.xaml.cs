/*
 * Declares a non-generic ReactiveUserControl base typed to MachineMovePanelVm, with an empty
 * constructor.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic.Gui.WPF
{
    public class MachineMovePanelViewBase : ReactiveUserControl<MachineMovePanelVm>
    {
        public MachineMovePanelViewBase()
        {
        }
    }
}
