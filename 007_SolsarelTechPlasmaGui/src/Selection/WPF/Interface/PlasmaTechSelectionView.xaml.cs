/*
 * Composes the plasma tech selection view from four child views for material, tech setting
 * consumables, consumables and cut setting selection. Each child gets its view model from the
 * matching property of this view model. The bindings exist only while the view is active.
 */
using System.Reactive.Disposables;
using Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Interaction logic for PlasmaTechSelectionView.xaml
    /// </summary>
    public partial class PlasmaTechSelectionView : PlasmaTechSelectionViewBase
    {
        public PlasmaTechSelectionView()
        {
            InitializeComponent();
            // Children are bound one way, so replacing a child view model property swaps that
            // child's content.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel,
                    vm => vm.MaterialSelectionVm,
                    view => view.viewMat.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.TechSettingConsumablesSelectionVm,
                    view => view.viewTechCons.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ConsumableSelectionVm,
                    view => view.viewCons.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                     vm => vm.CutSettingSelectionVm,
                    view => view.viewCutSelect.ViewModel)
                    .DisposeWith(disposables);
            });
        }
    }
}
