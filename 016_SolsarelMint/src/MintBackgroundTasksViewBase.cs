/*
 * Non-generic base that types the task list view to BackgroundTasksVm.
 */
using Solsarel.Core.Tasks.Gui;

namespace Solsarel.Mint
{
    public class MintBackgroundTasksViewBase : ReactiveUI.ReactiveUserControl<BackgroundTasksVm>
    {
    }
}
