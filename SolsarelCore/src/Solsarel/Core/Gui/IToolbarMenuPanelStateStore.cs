using System;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Keeps the state of toolbar panels between runs: Connect restores the state saved under the
    /// key and saves its changes until the returned handle is disposed.
    /// </summary>
    public interface IToolbarMenuPanelStateStore
    {
        IDisposable Connect(string key, ToolbarMenuPanelStateVm state);
    }
}
