/*
 * Declares a non-generic base class, a ReactiveUserControl typed to CurrentCommandsVm, with no
 * members of its own.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Pose.Gui.WPF
{
    public class CurrentCommandsViewBase : ReactiveUserControl<CurrentCommandsVm>
    {}
}
