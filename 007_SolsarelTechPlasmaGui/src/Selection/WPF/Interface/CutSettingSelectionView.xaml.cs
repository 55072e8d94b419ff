/*
 * Code-behind for a WPF view where the user picks a plasma process and a cut quality from two
 * combo boxes, with both selections two-way bound to the view model. On activation it binds the
 * group header and the selections, then watches the ViewModel property. On each change it disposes
 * the previous DynamicData list subscriptions, binds fresh read-only collections from the new view
 * model, and sets them as the combo boxes' item sources. Everything ends on deactivation.
 */
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Interaktionslogik für CutSettingSelectionView.xaml
    /// </summary>
    public partial class CutSettingSelectionView : CutSettingSelectionViewBase
    {
        /// <summary>
        /// Created anew on each activation and disposed with it; holds the per-view-model list
        /// subscriptions.
        /// </summary>
        private CompositeDisposable cleanup_ = null!;
        private IDisposable? qualityDisp_;
        private IDisposable? procDisp_;

        private ReadOnlyObservableCollection<PlasmaProcess>? availableProcesses_;
        public ReadOnlyObservableCollection<PlasmaProcess> AvailableProcesses => availableProcesses_!;

        private ReadOnlyObservableCollection<PlasmaQualityWrapper>? availableQualities_;
        public ReadOnlyObservableCollection<PlasmaQualityWrapper> AvailableQualities => availableQualities_!;

        public CutSettingSelectionView() {
            InitializeComponent();

            this.cmbProcess.DisplayMemberPath = nameof(PlasmaProcess.Name);
            this.cmbQuality.DisplayMemberPath = nameof(PlasmaQualityWrapper.DisplayValue);



            // -- Reactive --
            this.WhenActivated(e => {
                // Must exist before the ViewModel subscription below, because WhenAnyValue emits
                // the current value at once and that handler adds to this composite.
                this.cleanup_ = [];

                this.OneWayBind(this.ViewModel, vm => vm.CutSettingTitle, view => view.grpCutSettingSelection.Header).DisposeWith(e);

                this.Bind(this.ViewModel, vm => vm.SelectedProcess, view => view.cmbProcess.SelectedItem).DisposeWith(e);
                this.Bind(this.ViewModel, vm => vm.SelectedQuality, view => view.cmbQuality.SelectedItem).DisposeWith(e);

                this.WhenAnyValue(x => x.ViewModel).Subscribe(OnViewModelChanged).DisposeWith(e);

                this.cleanup_.DisposeWith(e);
            });
        }

        /// <summary>
        /// A null argument means nothing was subscribed yet, so nothing happens.
        /// </summary>
        private static void RemoveSub(IDisposable? disposable, CompositeDisposable composite) {
            if (disposable is not null) {
                composite.Remove(disposable);
                disposable.Dispose();
            }
        }

        private void OnViewModelChanged(CutSettingSelectionVm? vm) {
            // Cleared before the null check, so switching to a null view model still stops the
            // previous lists' updates.
            RemoveSub(this.procDisp_, this.cleanup_);
            this.procDisp_ = null;

            RemoveSub(this.qualityDisp_, this.cleanup_);
            this.qualityDisp_ = null;

            if (vm is null) {
                return;
            }

            // Process
            this.procDisp_ = this.ViewModel?.AvailableProcesses
                .Connect()
                .Bind(out availableProcesses_)
                .Subscribe()
                .DisposeWith(this.cleanup_);

            // Bind(out) in the chain above has just assigned the backing field, so this reads the
            // new collection.
            this.cmbProcess.ItemsSource = this.AvailableProcesses;

            // Qualities
            this.qualityDisp_ = this.ViewModel?.AvailableQualities
                .Connect()
                .Bind(out availableQualities_)
                .Subscribe()
                .DisposeWith(this.cleanup_);

            this.cmbQuality.ItemsSource = this.AvailableQualities;
        }
    }
}
