/*
 * Code-behind for a reactive WPF control with three combo boxes for material, thickness and
 * profile. On activation it binds the group header one way, the three selections two way and the
 * profile types one way, then subscribes to ViewModel changes. Materials and thicknesses come from
 * DynamicData sources. On each ViewModel change the two previous subscriptions are disposed, and
 * the new view model's sources are connected and mirrored into read-only collections that the
 * combos use. These subscriptions are tracked in cleanup_, which is created per activation and
 * disposed with it.
 */
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core;
using Solsarel.Tech.Plasma;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using System.Collections.Generic;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Interaction logic for MaterialAndProfileSelectionView.xaml
    /// </summary>
    public partial class MaterialAndProfileSelectionView : MaterialAndProfileSelectionViewBase
    {
        ReadOnlyObservableCollection<Material> availableMaterials_;
        public ReadOnlyObservableCollection<Material> AvailableMaterials => availableMaterials_;

        ReadOnlyObservableCollection<MaterialThicknessWrapper> availableThicknesses_;
        public ReadOnlyObservableCollection<MaterialThicknessWrapper> AvailableThicknesses => availableThicknesses_;


        CompositeDisposable cleanup_;
        IDisposable matDisp_;
        IDisposable thickDisp_;
        public MaterialAndProfileSelectionView()
        {
            InitializeComponent();

            cmbMaterialType.DisplayMemberPath = "Name";
            cmbMaterialThickness.DisplayMemberPath = "FriendlyName";

            this.WhenActivated(disposables =>
            {
                // Created before the ViewModel subscription, because WhenAnyValue delivers the
                // current value immediately and OnViewModelChanged adds to this composite.
                cleanup_ = new CompositeDisposable();

                this.OneWayBind(ViewModel,
                    vm => vm.MaterialGroupTitle,
                    view => view.grpMaterialSelection.Header)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.SelectedMaterial,
                    view => view.cmbMaterialType.SelectedItem)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.SelectedThickness,
                    view => view.cmbMaterialThickness.SelectedItem)
                    .DisposeWith(disposables);

                // Profile types are bound as given, with no DynamicData mirroring, so the view
                // model's value is used directly as the item source.
                this.OneWayBind(ViewModel,
                    vm => vm.MaterialProfileTypes,
                    view => view.cmbMaterialProfile.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.SelectedProfile,
                    view => view.cmbMaterialProfile.SelectedItem)
                    .DisposeWith(disposables);


                this.WhenAnyValue(x => x.ViewModel)
                    .Subscribe(OnViewModelChanged)
                    .DisposeWith(disposables);

                cleanup_.DisposeWith(disposables);

            });

        }

        /// <summary>
        /// Takes a subscription out of the composite and disposes it; a null handle, as before the
        /// first view model arrives, is skipped.
        /// </summary>
        static void RemoveSub(IDisposable disposable, CompositeDisposable composite)
        {
            if (disposable != null)
            {
                composite.Remove(disposable);
                disposable.Dispose();
            }
        }

        void OnViewModelChanged(MaterialAndProfileSelectionVm vm)
        {
            // Both previous subscriptions are released first, so a swap or a null view model
            // leaves no stale list feeding the combos.
            RemoveSub(matDisp_, cleanup_);
            matDisp_ = null;
            RemoveSub(thickDisp_, cleanup_);
            thickDisp_ = null;
            if (vm == null) return;

            // The available lists are read through MaterialSelectionVm, to which the view model is
            // cast.
            matDisp_ = ((MaterialSelectionVm)ViewModel).AvailableMaterials.Connect()
                .Bind(out availableMaterials_)
                .Subscribe()
                .DisposeWith(cleanup_);

            cmbMaterialType.ItemsSource = AvailableMaterials;

            thickDisp_ = ((MaterialSelectionVm)ViewModel)?.AvailableThicknesses.Connect()
                .Bind(out availableThicknesses_)
                .Subscribe()
                .DisposeWith(cleanup_);

            cmbMaterialThickness.ItemsSource = AvailableThicknesses;
        }
    }







    /// <summary>
    /// This code-behind structure is required to support view models through XAML
    /// </summary>
    public class MaterialAndProfileSelectionViewBase : ReactiveUserControl<MaterialAndProfileSelectionVm> { }
}
