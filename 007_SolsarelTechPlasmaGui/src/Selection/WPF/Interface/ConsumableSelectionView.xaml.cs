/*
 * Code-behind for a reactive WPF control that lets the user pick a consumable group from a combo
 * box. On activation it binds the group box header one way and the combo's selection two way to
 * the view model. It also watches the ViewModel property: on each change it tears down the old
 * DynamicData subscription and starts a new one. The new subscription mirrors the view model's
 * AvailableConsumables into a read-only collection that becomes the combo's item source.
 * Per-activation subscriptions live in cleanup_, which is disposed when the control deactivates.
 */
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
using DynamicData;
using MahApps.Metro.IconPacks;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Interaction logic for ConsumableSelectionView.xaml
    /// </summary>
    public partial class ConsumableSelectionView : ConsumableSelectionViewBase
    {
        CompositeDisposable cleanup_;
        IDisposable consDisp_;

        ReadOnlyObservableCollection<ConsumableGroupAlias> availableConsumableGroups_;
        public ReadOnlyObservableCollection<ConsumableGroupAlias> AvailableConsumableGroups => availableConsumableGroups_;

        public ConsumableSelectionView()
        {
            InitializeComponent();

            cmbConsumableGroup.DisplayMemberPath = "Name";

            this.WhenActivated(disposables =>
            {
                // This must exist before the WhenAnyValue subscription below, because WhenAnyValue
                // emits the current ViewModel at once and OnViewModelChanged adds its subscription
                // to this composite.
                cleanup_ = new CompositeDisposable();

                this.OneWayBind(ViewModel,
                    vm => vm.ConsumableAliasTitle,
                    view => view.grpConsumableSelection.Header)
                    .DisposeWith(disposables);


                this.Bind(ViewModel,
                        vm => vm.SelectedConsumables,
                        view => view.cmbConsumableGroup.SelectedItem)
                        .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel)
                    .Subscribe(OnViewModelChanged)
                    .DisposeWith(disposables);

                cleanup_.DisposeWith(disposables);
            });

        }

        static void RemoveSub(IDisposable disposable, CompositeDisposable composite)
        {
            if (disposable != null)
            {
                composite.Remove(disposable);
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Runs on every ViewModel change, null included, so the old view model's list stops
        /// flowing into the combo before a new one is connected.
        /// </summary>
        void OnViewModelChanged(ConsumableSelectionVm vm)
        {
            RemoveSub(consDisp_, cleanup_);
            consDisp_ = null;
            if (vm == null) return;

            this.consDisp_ = ViewModel?.AvailableConsumables.Connect()
               .Bind(out availableConsumableGroups_)
               .Subscribe()
               .DisposeWith(cleanup_);

            // Bind(out ...) has just produced a new collection instance, so the combo's source is
            // reset to it.
            cmbConsumableGroup.ItemsSource = AvailableConsumableGroups;
        }

    }







    /// <summary>
    /// This code-behind structure is required to support view models through XAML
    /// </summary>
    public class ConsumableSelectionViewBase : ReactiveUserControl<ConsumableSelectionVm> { }
}
