using ReactiveUI;

namespace Solsarel.Cnc.Gui.Machine.WPF
{
    /// <summary>
    /// Generic WPF base of a machine status workspace view; the program's view closes it over its
    /// own view model.
    /// </summary>
    public class MachineStatusWorkspaceViewBaseWpf<TViewModel> : ReactiveUserControl<TViewModel>
        where TViewModel : class
    {
    }
}
