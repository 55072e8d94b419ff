using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A history list (notifications, MDI commands): its title, entries, the selected entry and
    /// the command that clears it.
    /// </summary>
    public interface IHistoryVm
    {
        string Title { get; }

        ReadOnlyObservableCollection<VmBase> Entries { get; }

        VmBase SelectedEntry { get; set; }

        ReactiveCommand<Unit, Unit> ClearAll { get; }
    }
}
