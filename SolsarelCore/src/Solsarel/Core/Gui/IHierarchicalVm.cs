using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A node of a tree of view models: its name, its children and the selected child, and the
    /// model object it edits (null for a plain group).
    /// </summary>
    public interface IHierarchicalVm : INotifyPropertyChanged
    {
        string HierarchicalName { get; }

        ReadOnlyObservableCollection<IHierarchicalVm> Children { get; }

        IHierarchicalVm SelectedChild { get; set; }

        object ModelObject { get; }
    }
}
