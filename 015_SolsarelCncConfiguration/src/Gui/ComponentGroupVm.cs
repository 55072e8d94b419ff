using System.Collections.Generic;
using System.Collections.ObjectModel;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    /// <summary>
    /// A group header displayed in the configuration tree (e.g. "Probes (3)",
    /// "Base Components", "Option Groups"). Not bound to a model object.
    /// </summary>
    public class ComponentGroupVm : ReactiveObject, IHierarchicalVm
    {
        private readonly string baseTitle_;
        private readonly ObservableCollection<IHierarchicalVm> children_ =
            new ObservableCollection<IHierarchicalVm>();

        private string hierarchicalName_;
        private IHierarchicalVm selectedChild_;

        /// <param name="title">Base title, e.g. "Probes". Count is appended automatically via <see cref="SetChildren"/>.</param>
        public ComponentGroupVm(string title)
        {
            baseTitle_ = title;
            Children = new ReadOnlyObservableCollection<IHierarchicalVm>(children_);
            // The title has no count until SetChildren runs.
            hierarchicalName_ = title;
        }

        public string HierarchicalName
        {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }

        public ReadOnlyObservableCollection<IHierarchicalVm> Children { get; }

        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        /// <summary>
        /// Group headers carry no model object.
        /// </summary>
        public object ModelObject => null;

        /// <summary>
        /// Replaces the child list and updates the title to "base (count)".
        /// Call whenever the project is (re)loaded or refreshed.
        /// </summary>
        public void SetChildren(IEnumerable<IHierarchicalVm> children)
        {
            // The list is cleared and refilled in place, so bound views keep the same collection
            // instance.
            children_.Clear();
            foreach (var child in children) children_.Add(child);
            // Example: three children under "Probes" give the title "Probes (3)".
            HierarchicalName = $"{baseTitle_} ({children_.Count})";
        }
    }
}
