/*
 * Edits a list of option groups as one node of the configuration tree, with one editor VM per
 * group as its children. The child VMs live in a DynamicData source list. The constructor and
 * AssignModel fill that list from a groups config, and the Add and Delete commands change it. A
 * bound read-only copy feeds Children on the dispatcher. Whenever the list changes, or any child's
 * ModelObject changes, Model is rebuilt from the children's models, so Model follows the list
 * rather than the reverse.
 */
using Solsarel.Core.Gui;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Collections.ObjectModel;using System.Linq.Expressions;
using ReactiveUI;
using DynamicData;
using System.Reactive;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineOptionGroupsConfigVm : MachineEditableVmBase<MachineOptionGroupsConfig>,
        IHierarchicalVm, IDisposable
    {
        public string HierarchicalName { get { return hierarchicalName_; } private set { this.RaiseAndSetIfChanged(ref hierarchicalName_, value); } }
        public ReadOnlyObservableCollection<IHierarchicalVm> Children {  get { return groupsListRo_; } }
        public IHierarchicalVm SelectedChild {  get { return selectedChild_; } set { this.RaiseAndSetIfChanged(ref selectedChild_, value); } }

        public ReactiveCommand<Unit, Unit> AddGroup { get; }
        public ReactiveCommand<Unit, Unit> DeleteGroup { get; }

        private bool disposed_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        /// <summary>
        /// Single source for the child VMs: Children, Model and the count in HierarchicalName are
        /// all derived from it, and BuildModelFromVms requires every item to be a
        /// MachineOptionGroupConfigVm.
        /// </summary>
        private readonly SourceList<IHierarchicalVm> groupsList_ = new SourceList<IHierarchicalVm>();
        /// <summary>
        /// Watcher on the children's ModelObject values; it is null while the list is being
        /// refilled.
        /// </summary>
        private IDisposable? groupsSub_;
        private string hierarchicalName_;
        private readonly ReadOnlyObservableCollection<IHierarchicalVm> groupsListRo_;
        private IHierarchicalVm selectedChild_;


        public MachineOptionGroupsConfigVm(EditingVmCommonServices services) : base(services)
        {
            Model = MachineOptionGroupsConfig.GetDefaultConfig();
            SyncGroupsSourceList(Model.Groups);
            // The title followed by the group count in brackets, e.g. a title T with three groups
            // gives "T (3)".
            HierarchicalName = Model?.ComponentConfigTitle + $" ({groupsList_.Count})";

            // Every list changeset, including adds and deletes from the commands, rebuilds Model
            // and refreshes the count in the name on the dispatcher.
            groupsList_.Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Bind(out groupsListRo_, 25)
                .Subscribe(_ =>
                {
                    Model = BuildModelFromVms();
                    HierarchicalName = Model?.ComponentConfigTitle + $" ({groupsList_.Count})";
                })
                .DisposeWith(cleanup_);

            AddGroup = ReactiveCommand.Create(() =>
            {
                var newGroup = new MachineOptionGroupConfigVm(Services);
                groupsList_.Add(newGroup);
            }).DisposeWith(cleanup_);

            var hasselected_Obs = this.WhenAnyValue(x => x.SelectedChild)
                .Select(x => x is not null)
                .ObserveOn(SchedulerProvider.Dispatcher);

            DeleteGroup = ReactiveCommand.Create(() =>
            {
                // A selection of any other type is ignored, so the command then does nothing.
                if(selectedChild_ is MachineOptionGroupConfigVm child)
                {
                    groupsList_.Remove(child);
                }
            }, hasselected_Obs).DisposeWith(cleanup_);
        }

        public override void AssignModel(MachineOptionGroupsConfig model)
        {
            if(model is null) { throw new ArgumentNullException(nameof(model)); }
            // Child VMs are rebuilt from model.Groups first, and the resulting list changeset also
            // rebuilds Model from those VMs.
            SyncGroupsSourceList(model.Groups);
            base.AssignModel(model);
        }

        private void SyncGroupsSourceList(IEnumerable<MachineOptionGroupConfig>? groups)
        {
            // The watcher is dropped while the list is cleared and refilled, then attached again,
            // so it covers exactly the new children. The single Edit call delivers the clear and
            // all adds as one changeset.
            DisconnectGroupSub();
            groupsList_.Edit(inner =>
            {
                inner.Clear();
                if(groups is not null)
                {
                    foreach(var g in groups)
                    {
                        var vm = new MachineOptionGroupConfigVm(Services);
                        vm.AssignModel(g);
                        inner.Add(vm);
                    }
                }
            });
            ConnectGroupSub();
        }

        private void DisconnectGroupSub()
        {
            groupsSub_?.Dispose();
            groupsSub_ = null;
        }

        private void ConnectGroupSub()
        {
            // With the initial-value flag set, every child already present also emits once, so
            // Model is rebuilt as soon as the watcher attaches.
            groupsSub_ = groupsList_.Connect().WhenValueChanged(x => x.ModelObject, true)
                .Subscribe(_ =>
                {
                    Model = BuildModelFromVms();
                });
        }

        private MachineOptionGroupsConfig BuildModelFromVms()
        {
            var groupConfigRo = new List<MachineOptionGroupConfig>();
            foreach (var group in groupsList_.Items)
            {
                // This is a direct cast, so an item of any other IHierarchicalVm type throws
                // InvalidCastException here.
                groupConfigRo.Add(((MachineOptionGroupConfigVm)group).Model);
            }

            return new MachineOptionGroupsConfig(groupConfigRo);
        }

        public void Dispose()
        {
            if (!disposed_)
            {
                // Children are disposed before the subscriptions held in cleanup_ and before the
                // list itself. disposed_ makes repeated calls do nothing beyond
                // GC.SuppressFinalize.
                DisconnectGroupSub();
                foreach (var child in groupsList_.Items)
                {
                    if (child is IDisposable d) d.Dispose();
                }
                cleanup_.Dispose();
                groupsList_.Dispose();
                disposed_ = true;
            }

            GC.SuppressFinalize(this);
        }
    }
}
