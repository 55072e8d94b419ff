/*
 * Keeps an editable list of axis inertia entry view models and rebuilds an immutable
 * MachineAxisInertiaTableConfig from their Models, in list order. The rebuild runs whenever the
 * list changes or any entry's model changes. The entries sit in a SourceList bound, on the
 * dispatcher, to the read-only Entries collection. AddEntry appends an entry with the default
 * config, and DeleteEntry removes the given entry. AssignModel replaces all entries with fresh
 * view models and detaches the per-entry watcher while it does so.
 */
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineAxisInertiaTableConfigVm : MachineEditableVmBase<MachineAxisInertiaTableConfig>, IDisposable
    {
        public ReadOnlyObservableCollection<MachineAxisInertiaConfigVm> Entries { get { return entriesListRo_; } }
        public ReactiveCommand<Unit, Unit> AddEntry { get; private set; }
        public ReactiveCommand<MachineAxisInertiaConfigVm, Unit> DeleteEntry { get; private set; }

        private bool disposed_ = false;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private IDisposable? entryConfigSub_;
        private readonly SourceList<MachineAxisInertiaConfigVm> entriesList_ = new SourceList<MachineAxisInertiaConfigVm>();
        private readonly ReadOnlyObservableCollection<MachineAxisInertiaConfigVm> entriesListRo_;

        public MachineAxisInertiaTableConfigVm(EditingVmCommonServices services) : base(services)
        {
            Model = MachineAxisInertiaTableConfig.GetDefaultConfig();

            // Runs before the Connect below, so the bound collection's first change set already
            // contains these entries.
            SyncEntriesSourceList(Model.InertiaEntries);

            // Every add, remove or clear rebuilds Model from all entries' Models, read in list
            // order.
            entriesList_
                .Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Bind(out entriesListRo_)
                .Subscribe(_ =>
                {
                    List<MachineAxisInertiaConfig> conv = new List<MachineAxisInertiaConfig>();
                    foreach (var item in entriesList_.Items)
                    {
                        conv.Add(item.Model);
                    }
                    Model = new MachineAxisInertiaTableConfig(conv);
                })
                .DisposeWith(cleanup_);

            AddEntry = ReactiveCommand.Create(() =>
            {
                // A new entry starts with its default config, and the list subscription then adds
                // that config to Model.
                entriesList_.Add(new MachineAxisInertiaConfigVm(Services));
            })
            .DisposeWith(cleanup_);

            DeleteEntry = ReactiveCommand.Create<MachineAxisInertiaConfigVm>((MachineAxisInertiaConfigVm entry) =>
            {
                entriesList_.Remove(entry);
            })
            .DisposeWith(cleanup_);
        }

        /// <summary>
        /// A null model is ignored rather than rejected. The entries are rebuilt first, and then
        /// the base call receives the model.
        /// </summary>
        public override void AssignModel(MachineAxisInertiaTableConfig model)
        {
            if (null != model)
            {
                SyncEntriesSourceList(model.InertiaEntries);

                base.AssignModel(model);
            }
        }

        private void SyncEntriesSourceList(IEnumerable<MachineAxisInertiaConfig> inertiaEntries)
        {
            // Detached during the edit so the per-entry watcher is not attached while every entry
            // is being cleared and replaced.
            DisconnectEntriesSub();

            // Edit batches the clear and all adds into a single change set.
            entriesList_.Edit(inner =>
            {
                inner.Clear();
                if (null != inertiaEntries)
                {
                    foreach (var entry in inertiaEntries)
                    {
                        MachineAxisInertiaConfigVm vm = new MachineAxisInertiaConfigVm(Services);
                        vm.AssignModel(entry);

                        inner.Add(vm);
                    }
                }
            });

            // Because WhenValueChanged is given true, reconnecting also emits each entry's current
            // ModelObject, which rebuilds Model from the new entries.
            ConnectEntriesSub();
        }

        private void DisconnectEntriesSub()
        {
            entryConfigSub_?.Dispose();
            entryConfigSub_ = null;
        }

        private void ConnectEntriesSub()
        {
            // Watches ModelObject on every entry, including entries added later, and on any change
            // rebuilds the whole table from all entries.
            entryConfigSub_ = entriesList_.Connect()
                .WhenValueChanged(x => x.ModelObject, true)
                .Subscribe((_) =>
                {
                    List<MachineAxisInertiaConfig> conv = new List<MachineAxisInertiaConfig>();
                    foreach (var item in entriesList_.Items)
                    {
                        conv.Add(item.Model);
                    }
                    Model = new MachineAxisInertiaTableConfig(conv);
                });
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    DisconnectEntriesSub();

                    // Entries that implement IDisposable are disposed before the list that holds
                    // them.
                    foreach (MachineAxisInertiaConfigVm vm in entriesList_.Items)
                    {
                        (vm as IDisposable)?.Dispose();
                    }

                    // Disposes the list-binding subscription and both commands.
                    cleanup_.Dispose();
                    entriesList_.Dispose();
                }
                disposed_ = true;
            }
        }
        #endregion
    }
}
