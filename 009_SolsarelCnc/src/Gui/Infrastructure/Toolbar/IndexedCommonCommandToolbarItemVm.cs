using System.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Infrastructure.Toolbar
{
    /// <summary>
    /// A toolbar button of a row that shares one command: pressing it runs the command with this
    /// button's index.
    /// </summary>
    public class IndexedCommonCommandToolbarItemVm : ToolbarItemVm
    {
        public int Index { get; }

        public ReactiveCommand<int, Unit> Command { get; }

        public IndexedCommonCommandToolbarItemVm(int index, ReactiveCommand<int, Unit> command)
        {
            Index = index;
            Command = command;
        }
    }
}
