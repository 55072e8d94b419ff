/*
 * Non-generic ReactiveUI user control base typed to ControlUpdateVm, for views to derive from.
 */
using ReactiveUI;

namespace ControlUpdateTool.Control
{
    public class ControlUpdateViewBase : ReactiveUserControl<ControlUpdateVm>
    {
    }
}
