/*
 * Non-generic base that closes ReactiveUserControl over ToolChangerActionsVm for XAML.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Tooling.Gui.WPF {
    public class ToolChangerActionsViewBase : ReactiveUserControl<ToolChangerActionsVm> {
    }

}
