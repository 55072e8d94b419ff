/*
 * Declares a non-generic ReactiveUserControl base over LifterConfigVm, so XAML can derive from it.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Lifter.Gui.WPF
{
    public class LifterConfigViewBase : ReactiveUserControl<LifterConfigVm> { }
}
