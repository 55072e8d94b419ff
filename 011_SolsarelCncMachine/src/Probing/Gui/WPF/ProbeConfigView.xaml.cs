/*
 * Defines a non-generic ReactiveUI user control base for views of ProbeConfigVm.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Probing.Gui.WPF
{
    public class ProbeConfigViewBase : ReactiveUserControl<ProbeConfigVm> { }
}
