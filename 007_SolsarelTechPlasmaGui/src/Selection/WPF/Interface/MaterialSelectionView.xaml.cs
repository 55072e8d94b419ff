/*
 * Lets the user pick a material and a thickness from two combo boxes bound to a
 * MaterialSelectionVm. Each activation binds the group header and both selections. Each view model
 * change rebuilds the item lists: the old list subscriptions are dropped, the view model's
 * DynamicData sources are bound into fresh read-only collections, and those collections become the
 * combo boxes' items. The list subscriptions live in cleanup_, which is disposed when the view
 * deactivates.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Tech.Plasma;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    public class MaterialSelectionViewBase : ReactiveUserControl<MaterialSelectionVm> { }

    /// <summary>
    /// Interaction logic for MaterialSelectionView.xaml
    /// </summary>
    public partial class MaterialSelectionView : MaterialSelectionViewBase
    {
        /// <summary>
        /// Holds the list subscriptions of the current activation and is replaced on every
        /// activation.
        /// </summary>
        private CompositeDisposable cleanup_;
        /// <summary>
        /// Kept so the next view model change can take exactly these subscriptions back out of
        /// cleanup_.
        /// </summary>
        private IDisposable matDisp_;
        private IDisposable thickDisp_;

        private ReadOnlyObservableCollection<Material> availableMaterials_;
        private ReadOnlyObservableCollection<MaterialThicknessWrapper> availableThicknesses_;

        public ReadOnlyObservableCollection<Material> AvailableMaterials => availableMaterials_;
        public ReadOnlyObservableCollection<MaterialThicknessWrapper> AvailableThicknesses => availableThicknesses_;

        public MaterialSelectionView()
        {
            InitializeComponent();
            this.cmbMaterialType.DisplayMemberPath = "Name";
            this.cmbMaterialThickness.DisplayMemberPath = "FriendlyName";
            this.WhenActivated(disposables =>
            {
                // This must be set before the WhenAnyValue subscription below, because that
                // subscription emits the current view model at once and OnViewModelChanged adds to
                // cleanup_.
                cleanup_ = new CompositeDisposable();
                this.OneWayBind(ViewModel, vm => vm.MaterialGroupTitle, view => view.grpMaterialSelection.Header).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedMaterial, view => view.cmbMaterialType.SelectedItem).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedThickness, view => view.cmbMaterialThickness.SelectedItem).DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel).Subscribe(OnViewModelChanged).DisposeWith(disposables);
                cleanup_.DisposeWith(disposables);
            });
        }

        private void OnViewModelChanged(MaterialSelectionVm vm)
        {
            RemoveSub(matDisp_, cleanup_);
            matDisp_ = null;
            RemoveSub(thickDisp_, cleanup_);
            thickDisp_ = null;

            if (vm == null)
                return;

            // Bind assigns a new collection on each call, so ItemsSource is set again afterwards
            // rather than once in the constructor.
            matDisp_ = ViewModel.AvailableMaterials.Connect()
                .Bind(out availableMaterials_)
                .Subscribe()
                .DisposeWith(cleanup_);

            this.cmbMaterialType.ItemsSource = this.AvailableMaterials;

            thickDisp_ = ViewModel?.AvailableThicknesses.Connect()
            .Bind(out availableThicknesses_)
            .Subscribe()
            .DisposeWith(cleanup_);

            this.cmbMaterialThickness.ItemsSource = AvailableThicknesses;
        }

        /// <summary>
        /// A null handle, as on the first change, is skipped.
        /// </summary>
        private static void RemoveSub(IDisposable disposable, CompositeDisposable composite)
        {
            if (null != disposable)
            {
                composite.Remove(disposable);
                disposable.Dispose();
            }
        }
    }
}
