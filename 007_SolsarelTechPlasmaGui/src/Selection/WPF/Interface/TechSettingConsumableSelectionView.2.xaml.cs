/*
 * Lets the user choose a consumable group, a plasma gas and a shield gas for a tech setting, each
 * from a combo box that shows the item's Name. Each activation binds the group header and the
 * three selections two-way to the TechSettingConsumableSelectionVm and creates a new cleanup_
 * composite. When the view model changes, the three old list subscriptions are removed and
 * disposed. If a view model is present, each of its DynamicData lists is bound into a new
 * read-only collection that becomes the matching combo box's items. Deactivation disposes the
 * bindings and cleanup_ together.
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
    /// <summary>
    /// Interaction logic for TechSettingConsumableSelectionView.xaml
    /// </summary>
    public partial class TechSettingConsumableSelectionView : TechSettingConsumableSelectionViewBase
    {
        /// <summary>
        /// Owns the list subscriptions of the current activation only.
        /// </summary>
        private CompositeDisposable cleanup_;
        /// <summary>
        /// Kept per list so that a view model change can remove just these subscriptions from
        /// cleanup_.
        /// </summary>
        private IDisposable consDisp_;
        private IDisposable plasmaDisp_;
        private IDisposable shieldDisp_;

        private ReadOnlyObservableCollection<ConsumableGroup> availableConsumableGroups_;
        private ReadOnlyObservableCollection<Gas> availablePlasmaGases_;
        private ReadOnlyObservableCollection<Gas> availableShieldGases_;

        public ReadOnlyObservableCollection<ConsumableGroup> AvailableConsumableGroups => availableConsumableGroups_;
        public ReadOnlyObservableCollection<Gas> AvailablePlasmaGases => availablePlasmaGases_;
        public ReadOnlyObservableCollection<Gas> AvailableShieldGases => availableShieldGases_;

        public TechSettingConsumableSelectionView()
        {
            InitializeComponent();
            this.cmbConsumableGroup.DisplayMemberPath = "Name";
            this.cmbPlasmaGas.DisplayMemberPath = "Name";
            this.cmbShieldGas.DisplayMemberPath = "Name";

            this.WhenActivated(disposables =>
            {
                cleanup_ = new CompositeDisposable();
                this.OneWayBind(ViewModel, vm => vm.TechTableTitle, view => view.grpConsumableSelection.Header).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedConsumableGroup, view => view.cmbConsumableGroup.SelectedItem).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedPlasmaGas, view => view.cmbPlasmaGas.SelectedItem).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedShieldGas, view => view.cmbShieldGas.SelectedItem).DisposeWith(disposables);

                // WhenAnyValue emits the current view model immediately, so the lists fill on
                // activation, and cleanup_ must already be set above.
                this.WhenAnyValue(x => x.ViewModel).Subscribe(OnViewModelChanged).DisposeWith(disposables);
                cleanup_.DisposeWith(disposables);
            });
        }

        private void OnViewModelChanged(TechSettingConsumableSelectionVm vm)
        {
            // Clearing the fields means that, after a null view model, the next change finds
            // nothing left to remove.
            RemoveSub(consDisp_, cleanup_);
            consDisp_ = null;
            RemoveSub(plasmaDisp_, cleanup_);
            plasmaDisp_ = null;
            RemoveSub(shieldDisp_, cleanup_);
            shieldDisp_ = null;

            if (vm == null)
                return;

            consDisp_ = ViewModel?.AvailableConsumableGroups.Connect()
                .Bind(out availableConsumableGroups_)
                .Subscribe()
                .DisposeWith(cleanup_);

            // Reassigned on every change because Bind has replaced the collection that the
            // property returns.
            this.cmbConsumableGroup.ItemsSource = AvailableConsumableGroups;

            plasmaDisp_ = ViewModel?.AvailablePlasmaGases.Connect()
                .Bind(out availablePlasmaGases_)
                .Subscribe()
                .DisposeWith(cleanup_);

            this.cmbPlasmaGas.ItemsSource = AvailablePlasmaGases;

            shieldDisp_ = ViewModel?.AvailableShieldGases.Connect()
            .Bind(out availableShieldGases_)
            .Subscribe()
            .DisposeWith(cleanup_);

            this.cmbShieldGas.ItemsSource = AvailableShieldGases;
        }

        /// <summary>
        /// Takes a subscription out of the composite and disposes it; a null handle, as before the
        /// first bind, is skipped.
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
