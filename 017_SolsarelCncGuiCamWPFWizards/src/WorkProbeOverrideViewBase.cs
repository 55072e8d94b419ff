/*
 * Non-generic ReactiveUI user control typed to WorkProbeOverrideVm, so a XAML view can derive from
 * it.
 */
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    public class WorkProbeOverrideViewBase : ReactiveUserControl<WorkProbeOverrideVm>
    {
        public WorkProbeOverrideViewBase()
        {
        }
    }
}
