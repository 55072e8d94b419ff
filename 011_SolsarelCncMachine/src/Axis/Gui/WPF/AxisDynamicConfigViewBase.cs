/*
 * Closes ReactiveUserControl over AxisDynamicConfigVm as a non-generic class that a view can
 * derive from.
 */
using Solsarel.Cnc.Machine.Axis.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Axis.Gui.WPF
{
    public class AxisDynamicConfigViewBase : ReactiveUserControl<AxisDynamicConfigVm>
    {

    }
}
