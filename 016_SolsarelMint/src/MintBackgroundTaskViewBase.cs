/*
 * Non-generic base that types the task view to BackgroundTaskVm.
 */
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Mint
{
    public class MintBackgroundTaskViewBase 
        : ReactiveUI.ReactiveUserControl<Solsarel.Core.Tasks.Gui.BackgroundTaskVm> 
    {
    }
}
