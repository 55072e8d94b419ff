/*
 * Wraps one hierarchical node as the root of a tree: the node is the only child, starts out
 * selected, and lends its name and model object to the root.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Reactive;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The root of a tree view: holds one node as its only child, takes that node's name and
    /// selects it at once.
    /// </summary>
    public class TopHierarchicalVm : ReactiveObject, IHierarchicalVm
    {
        private readonly ObservableAsPropertyHelper<string> hierarchicalName_;
        private IHierarchicalVm selectedChild_;

        public TopHierarchicalVm(ISchedulerProvider schedulerProvider, IHierarchicalVm child)
        {
            if (schedulerProvider == null) { throw new ArgumentNullException(nameof(schedulerProvider)); }
            WrappedChild = child ?? throw new ArgumentNullException(nameof(child));
            // The inner ObservableCollection is not kept anywhere, so Children stays exactly this
            // one child.
            Children = new ReadOnlyObservableCollection<IHierarchicalVm>(new ObservableCollection<IHierarchicalVm> { child });
            // This sets the field directly, so no change is raised during construction.
            selectedChild_ = child;
            // The name starts as the child's current name and follows its changes on the immediate
            // scheduler, so HierarchicalName updates as soon as the child's name changes.
            hierarchicalName_ = child.WhenAnyValue(x => x.HierarchicalName)
                .ToProperty(this, x => x.HierarchicalName, child.HierarchicalName, scheduler: schedulerProvider.Immediate);
        }

        public IHierarchicalVm WrappedChild { get; }

        public string HierarchicalName => hierarchicalName_.Value;

        public ReadOnlyObservableCollection<IHierarchicalVm> Children { get; }

        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public object ModelObject => WrappedChild.ModelObject;
    }
}
