/*
 * Shows a hierarchy as a tree with the selected node beside it. The tree's items come from the
 * view model's children, and the tree selection is written back as the selected child. That child
 * then drives both the hosted detail view and the name label.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    public class HierarchicalRootViewBase : ReactiveUserControl<IHierarchicalVm>
    {
        public HierarchicalRootViewBase()
        {
        }
    }

    public partial class HierarchicalRootView
    {
        public HierarchicalRootView()
        {
            InitializeComponent();
            this.WhenActivated(
                disposables =>
                    {
                        this.OneWayBind(this.ViewModel, vm => vm.Children, view => view.treeView.ItemsSource)
                            .DisposeWith(disposables);
                        // Selection flows from the view to the view model; the as cast turns items
                        // that are not IHierarchicalVm into null.
                        this.WhenAnyValue(x => x.treeView.SelectedItem)
                            .Subscribe(x => this.ViewModel.SelectedChild = x as IHierarchicalVm).DisposeWith(disposables);
                        this.OneWayBind(this.ViewModel, vm => vm.SelectedChild, view => view.displayHost.ViewModel)
                            .DisposeWith(disposables);
                        this.OneWayBind(this.ViewModel, vm => vm.SelectedChild.HierarchicalName, view => view.txtSelectedName.Text)
                            .DisposeWith(disposables);
                    });
        }
    }
}
