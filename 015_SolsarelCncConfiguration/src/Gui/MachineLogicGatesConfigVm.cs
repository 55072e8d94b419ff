/*
 * Presents the list of logic gates as a tree node whose children are one MachineLogicGateConfigVm
 * per gate, and rebuilds an aggregate MachineLogicGatesConfig from the children's models. Gate vms
 * live in a DynamicData SourceList. One subscription binds the list to Children and rebuilds Model
 * and the node title on each list change. Another watches each gate's ModelObject and rebuilds
 * Model when a gate is edited. AssignModel replaces all gate vms in a single edit while the
 * per-gate watcher is disconnected, and AddGate and DeleteGate change the list in place.
 */
using System; 
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineLogicGatesConfigVm 
        : MachineEditableVmBase<MachineLogicGatesConfig>, IHierarchicalVm, IDisposable
    {
        #region IDisposable Support

        private bool disposed_;
        /// <summary>
        /// cleanup_ owns the list binding and both commands; the per-gate watcher is kept
        /// separately in gatesConfigSub_ so it can be dropped and reconnected around each bulk
        /// sync.
        /// </summary>
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private readonly SourceList<IHierarchicalVm> gatesList_ = new SourceList<IHierarchicalVm>();
        private IDisposable gatesConfigSub_;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    // The per-gate watcher goes first so it no longer reacts while gates are
                    // disposed; a gate vm is disposed only if it implements IDisposable.
                    DisconnectGateSub();
                    foreach (var gateVm in gatesList_.Items)
                    {
                        (gateVm as IDisposable)?.Dispose();
                    }
                    cleanup_.Dispose();
                    gatesList_.Dispose();
                }

                disposed_ = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support

        #region IHierarchicalVm

        private string hierarchicalName_;
        /// <summary>
        /// Filled by Bind in the constructor, updated on the dispatcher and exposed as Children.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IHierarchicalVm> gatesListRo_;
        private IHierarchicalVm selectedChild_;

        /// <inheritdoc />
        public string HierarchicalName
        {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => gatesListRo_;

        /// <inheritdoc />
        /// <see cref="SelectedChild"/>
        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        #endregion IHierarchicalVm

        #region Config Vms

        public ReactiveCommand<Unit, Unit> AddGate { get; private set; }
        public ReactiveCommand<Unit, Unit> DeleteGate { get; private set; }

        #endregion Config Vms

        #region Constructors

        public MachineLogicGatesConfigVm(EditingVmCommonServices services)
            : base(services)
        {
            Model = MachineLogicGatesConfig.GetDefaultConfig();

            // Gate vms for the default gates are created before the bindings below exist.
            SyncGatesSourceList(Model.Gates);
            // The title is the config title followed by the gate count, so three gates give a
            // title ending in ' (3)'.
            HierarchicalName = Model?.ComponentConfigTitle + $" ({gatesList_.Count})";

            // bind the notifications
            gatesList_
                .Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Bind(out gatesListRo_)
                .Subscribe((x) =>
                {
                    // The config is rebuilt from scratch in list order on every change set, so
                    // adds, removals and bulk syncs all yield a new config holding each gate vm's
                    // current Model.
                    var modelList = new List<MachineLogicGateConfig>();

                    foreach (var gate in gatesList_.Items)
                    {
                        modelList.Add((gate as MachineLogicGateConfigVm).Model);
                    }

                    Model = new MachineLogicGatesConfig(modelList);
                    HierarchicalName = Model?.ComponentConfigTitle + $" ({gatesList_.Count})";
                })
                .DisposeWith(cleanup_);

            AddGate = ReactiveCommand.Create(() => 
            {
                // A new gate starts from its own default config; adding it triggers the binding
                // above, which rebuilds Model to include it.
                var gateVm = new MachineLogicGateConfigVm(Services);
                gatesList_.Add(gateVm);
            }).DisposeWith(cleanup_);

            // DeleteGate can execute only while SelectedChild is non-null.
            var anySelectedIh = this.WhenAnyValue(x => x.SelectedChild).Select(x => x != null).ObserveOn(SchedulerProvider.Dispatcher);
            DeleteGate = ReactiveCommand.Create(() =>
            {
                gatesList_.Remove(selectedChild_ as MachineLogicGateConfigVm);
            }, anySelectedIh).DisposeWith(cleanup_);
        }

        public override void AssignModel(MachineLogicGatesConfig model)
        {
            if(model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Gate vms are rebuilt from model.Gates before the base assignment.
            SyncGatesSourceList(model.Gates);
            base.AssignModel(model);
        }

        private void SyncGatesSourceList(IEnumerable<MachineLogicGateConfig> gates)
        {
            DisconnectGateSub();
            // Clear and refill run inside one Edit, so subscribers get a single change set rather
            // than one per gate.
            gatesList_.Edit((inner) => 
            {
                inner.Clear();
                if(gates != null)
                {
                    foreach (var gate in gates)
                    {
                        var gateVm = new MachineLogicGateConfigVm(Services);
                        // Each gate vm gets its config through AssignModel, which throws on a null
                        // entry in gates.
                        gateVm.AssignModel(gate);
                        inner.Add(gateVm);
                    }
                }
            });
            ConnectGateSub();
        }

        private void DisconnectGateSub()
        {
            gatesConfigSub_?.Dispose();
            gatesConfigSub_ = null;
        }
        private void ConnectGateSub()
        {
            // Initial-value notification makes the watcher emit once for each existing gate as
            // soon as it connects, so Model is rebuilt from the new vms at once; gates added later
            // are watched too.
            gatesConfigSub_ = gatesList_
                .Connect()
                .WhenValueChanged(x => x.ModelObject, true)
                .Subscribe((s) =>
            {
                var modelList = new List<MachineLogicGateConfig>();

                foreach (var gate in gatesList_.Items)
                {
                    modelList.Add((gate as MachineLogicGateConfigVm).Model);
                }

                Model = new MachineLogicGatesConfig(modelList);
            });

        }
        #endregion Constructors
    }
}
