/*
 * Keeps a list of editing view models in step with a reactive repository of unique entities. When
 * a model is assigned, the repository's entity changes are replayed on the dispatcher into a
 * source list, one view model per entity. That list is bound to the read-only collection the view
 * sees. Changes seen through each view model's ModelObject are written back to the repository with
 * AddOrUpdate. All subscriptions from one assignment live in Cleanup and are disposed when the
 * next model is assigned.
 */
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using Solsarel.Core.Gui;
using Solsarel.Core.Unique;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class UniqueEntityRepositoryVm<T> : PlasmaTechEditableVmBase<IUniqueEntityRepository<T>>, IUniqueEntityRepositoryVm
    where T : IUniqueEntity<T>, IPlasmaTechEntity, new()
    {
        #region Protected Properties
        /// <summary>
        /// Holds the source list and the subscriptions of the current model assignment. Each
        /// AssignModel call disposes it and replaces it.
        /// </summary>
        protected CompositeDisposable Cleanup { get; set; }
        #endregion
        #region Private Fields

        private IPlasmaTechEditingVm selectedVm_;
        private IList selectedVms_;
        private bool isReadOnly_;

        private SourceList<IPlasmaTechEditingVm> editableVms_;
        private ReadOnlyObservableCollection<IPlasmaTechEditingVm> editableVmsRo_;
        #endregion

        #region Public Properties

        public IPlasmaTechEditingVm SelectedVm
        {
            get => selectedVm_;
            set => this.RaiseAndSetIfChanged(ref selectedVm_, value);
        }

        public IList SelectedVms
        {
            get => selectedVms_;
            // Unlike the other setters, this one always raises the change, even when the same list
            // instance is set again, so selection-dependent observables re-evaluate.
            set
            {
                selectedVms_ = value;
                this.RaisePropertyChanged(nameof(SelectedVms));
            }
        }

        public bool IsReadOnly
        { get => isReadOnly_;
            set => this.RaiseAndSetIfChanged(ref isReadOnly_, value);
        }

        public ReadOnlyObservableCollection<IPlasmaTechEditingVm> EditableVms=> editableVmsRo_;
        #endregion

        #region Constructors
        public UniqueEntityRepositoryVm(PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            // Each activation re-runs AssignModel with the current model, which rebuilds the view
            // models and subscriptions. These are kept in Cleanup rather than in the activation's
            // disposables, so they last until the next assignment.
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                if (Model != null)
                {
                    AssignModel(Model);
                }
            });
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The previous Cleanup is disposed before anything new is built, so old subscriptions stop
        /// feeding the old source list. With a null model only that disposal happens: EditableVms
        /// keeps its last collection, which no longer updates.
        /// </summary>
        public override void AssignModel(IUniqueEntityRepository<T> model)
        {
            base.AssignModel(model);

            if (Cleanup != null)
            {
                Cleanup.Dispose();
                Cleanup = null;
            }
            Cleanup = new CompositeDisposable();

            if (model != null)
            {
                // A fresh source list is created for each assignment and disposed along with
                // Cleanup.
                editableVms_ = new SourceList<IPlasmaTechEditingVm>().DisposeWith(Cleanup);

                // Each batch of repository changes is applied inside one Edit call, so observers
                // of the source list see a single change set. Only Add, AddRange, Remove and
                // RemoveRange are handled; a change with any other reason leaves the view-model
                // list untouched.
                model.Entities
                .Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(changes => {
                    editableVms_.Edit(innerlist=> {
                        foreach (var change in changes)
                        {
                            if (change.Reason == ListChangeReason.Add)
                            {
                                AddEntityVm(innerlist, change.Item.Current);
                            }
                            else if(change.Reason == ListChangeReason.AddRange)
                            {
                                foreach(var item in change.Range)
                                {
                                    AddEntityVm(innerlist, item);
                                }
                            }
                            else if (change.Reason == ListChangeReason.Remove)
                            {
                                RemoveEntityVm(innerlist, change.Item.Current);
                            }
                            else if (change.Reason == ListChangeReason.RemoveRange)
                            {
                                foreach (var item in change.Range)
                                {
                                    RemoveEntityVm(innerlist, item);
                                }
                            }
                        }
                    });
                })
                .DisposeWith(Cleanup);
                
                // Binds the source list to the collection exposed as EditableVms with a reset
                // threshold of 25: a change set larger than that resets the bound collection
                // instead of applying items one by one. DisposeMany disposes view models as they
                // leave the list. The next subscription requests an initial value, so each view
                // model's ModelObject is written back through AddOrUpdate once when it is added,
                // and again on each later change.
                editableVms_.Connect()
                .Bind(out editableVmsRo_, 25)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(Cleanup);

                // subscribe to value changed on the item vm to write to repository for save
                editableVms_.Connect()
                    .WhenValueChanged(x=>x.ModelObject, true)
                    .Subscribe(ent=>Model.AddOrUpdate((T)ent))
                    .DisposeWith(Cleanup);
                // raise prop changed for ro observable list to update ui

                this.RaisePropertyChanged(nameof(EditableVms));
            }
        }

        /// <summary>
        /// Adds a view model only when no existing view model's ModelObject equals the entity. A
        /// repeated add in the change stream therefore still leaves one view model per entity.
        /// </summary>
        private void AddEntityVm(IExtendedList<IPlasmaTechEditingVm> list, T entity)
        {
            var existingEnt = list.FirstOrDefault(x => ((x.ModelObject as IPlasmaTechEntity).Equals(entity)));
            if (existingEnt == null)
            {
                list.Add(CreateVmFromEntity(entity));
            }
        }

        /// <summary>
        /// Removes the first view model whose ModelObject equals the entity; an entity with no view
        /// model is ignored.
        /// </summary>
        private void RemoveEntityVm(IExtendedList<IPlasmaTechEditingVm> list, T entity)
        {
            var existingEnt = list.FirstOrDefault(x => ((x.ModelObject as IPlasmaTechEntity).Equals(entity)));
            if(existingEnt != null)
            {
                list.Remove(existingEnt);
            }
        }

        /// <summary>
        /// Gets a view model from the factory using the shared services and the entity, then
        /// assigns the entity as its model.
        /// </summary>
        private IPlasmaTechEditingVm CreateVmFromEntity(T ent)
        {
            var vm = PlasmaEditingServices.Factory.Create(
                 new PlasmaTechEditingVmFactoryArgs(
                     PlasmaEditingServices,
                     ent));
            vm.AssignModel(ent);
            return vm;
        }

        /// <summary>
        /// Asks the factory which view-model type it has registered for T.
        /// </summary>
        public Type GetVmType() => PlasmaEditingServices.Factory.GetRegisteredReturnType(typeof(T));

        /// <summary>
        /// Header text is passed through the shared translator.
        /// </summary>
        public string TranslateHeader(string header) => Translator.Translate(header);
        #endregion
        string IUniqueEntityRepositoryVm.Title => Title;
    }
}
