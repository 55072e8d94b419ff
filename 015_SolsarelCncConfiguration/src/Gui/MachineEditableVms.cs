/*
 * Keeps immutable machine configuration models in step with editable view models for a tree-style
 * editor. The two list-based view models hold their children in a DynamicData SourceList. That
 * list is bound on the dispatcher to a read-only Children collection, and a new model is rebuilt
 * from the children's models whenever a child's ModelObject changes. AssignModel recreates the
 * children from an incoming model, dropping the child-change subscription during the rebuild and
 * reconnecting it afterwards. The remap view model mirrors four model fields into titled input
 * view models. While activated, it turns each edit into a new MachineRemapConfig and writes model
 * changes back into the inputs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    #region Sequential outputs ...

    /// <summary>
    /// Edits a list of position-dependent outputs, one MachinePositionDependentOutputConfigVm child
    /// per output, and exposes add and delete commands; Model is always replaced by a new instance
    /// built from the children rather than mutated.
    /// </summary>
    public class MachinePositionDependentOutputsConfigVm :
        MachineEditableVmBase<MachinePositionDependentOutputsConfig>,
        IHierarchicalVm
    {
        #region Hierarchical behavior ...

        private string hierarchicalName_;
        /// <summary>
        /// Shows the config title followed by the child count, for example "Title (3)" with three
        /// outputs.
        /// </summary>
        public string HierarchicalName
        {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }

        /// <summary>
        /// The mutable source of children; the UI sees only its bound copy in Children, which is
        /// updated on the dispatcher scheduler.
        /// </summary>
        private readonly SourceList<IHierarchicalVm> outputsList_ = new SourceList<IHierarchicalVm>();
        private readonly ReadOnlyObservableCollection<IHierarchicalVm> outputsListRo_;
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => outputsListRo_;

        /// <summary>
        /// Drives whether DeleteOutput can execute.
        /// </summary>
        private IHierarchicalVm selectedChild_;
        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        /// <summary>
        /// Kept apart from cleanup_ because SyncOutputsSourceList disposes and replaces it on every
        /// rebuild of the list.
        /// </summary>
        private IDisposable outputsConfigSub_;
        private bool disposed_;
        /// <summary>
        /// The child-change subscription is released before children, commands and the list are
        /// disposed; disposed_ makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    DisconnectOutputSub();
                    foreach (var child in outputsList_.Items)
                    {
                        (child as IDisposable)?.Dispose();
                    }
                    cleanup_.Dispose();
                    outputsList_.Dispose();
                }
                disposed_ = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public ReactiveCommand<Unit, Unit> AddOutput { get; private set; }
        public ReactiveCommand<Unit, Unit> DeleteOutput { get; private set; }

        /// <summary>
        /// Field initializers run before the constructor body, so this is ready for the DisposeWith
        /// calls below even though it is declared after them.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable cleanup_ = new System.Reactive.Disposables.CompositeDisposable();
        /// <summary>
        /// Order matters: the default model seeds the children, the name is computed from that
        /// count, and only then is the list bound, so the binding sees the existing children.
        /// </summary>
        public MachinePositionDependentOutputsConfigVm(EditingVmCommonServices services) :
            base(services)
        {
            // Init model
            Model = MachinePositionDependentOutputsConfig.GetDefaultConfig();
            // Init list of children
            SyncOutputsSourceList(Model.Outputs);
            HierarchicalName = Model?.ComponentConfigTitle + $" ({outputsList_.Count})";
            outputsList_
                .Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Bind(out outputsListRo_)
                .Subscribe(_ =>
                {
                    // Rebuilds from every item, not only the changeset, and casts each one, so the
                    // list must hold only MachinePositionDependentOutputConfigVm instances, which
                    // are the only type added in this class.
                    var outputs = new List<MachinePositionDependentOutputConfig>();
                    foreach (var o in outputsList_.Items)
                    {
                        outputs.Add(((MachinePositionDependentOutputConfigVm)o).Model);
                    }
                    // Runs on the dispatcher after each add, remove or rebuild, so the "(n)"
                    // suffix tracks the list; adding a fourth output changes "Title (3)" to "Title
                    // (4)".
                    Model = new MachinePositionDependentOutputsConfig(outputs);
                    HierarchicalName = Model?.ComponentConfigTitle + $" ({outputsList_.Count})";
                })
                .DisposeWith(cleanup_);

            // Init command for user to add output
            AddOutput = ReactiveCommand
                .Create(() =>
                {
                    // The new child gets a default model before it is added, so the rebuild
                    // triggered by the Add already has a model to collect.
                    var newOutput = new MachinePositionDependentOutputConfigVm(Services);
                    newOutput.AssignModel(MachinePositionDependentOutputConfig.GetDefaultConfig());
                    outputsList_.Add(newOutput);
                })
                .DisposeWith(cleanup_);
            // Init command for user to delete output
            var canDeleteObs = this
                .WhenAnyValue(x => x.SelectedChild)
                .Select(x => x != null)
                .ObserveOn(SchedulerProvider.Dispatcher);
            // Enabled only while SelectedChild is non-null; the "as" cast passes null to Remove
            // when the selection is of another type.
            DeleteOutput = ReactiveCommand
                .Create(() => { outputsList_.Remove(selectedChild_ as MachinePositionDependentOutputConfigVm); }, canDeleteObs)
                .DisposeWith(cleanup_);
        }

        /// <summary>
        /// Null throws. Children are recreated before base.AssignModel so they match the model
        /// being assigned; the bound subscription then replaces Model with a new instance built
        /// from those children and refreshes the name.
        /// </summary>
        public override void AssignModel(MachinePositionDependentOutputsConfig model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            SyncOutputsSourceList(model.Outputs);
            // Make sure others are synced
            base.AssignModel(model);
        }

        /// <summary>
        /// Disconnecting first keeps Clear and the re-adds from firing the child-change handler;
        /// Edit applies them as one changeset, and null outputs leaves the list empty.
        /// </summary>
        private void SyncOutputsSourceList(IEnumerable<MachinePositionDependentOutputConfig> outputs)
        {
            DisconnectOutputSub();
            outputsList_.Edit(inner =>
            {
                inner.Clear();
                if (outputs != null)
                {
                    foreach (var m in outputs)
                    {
                        var i = new MachinePositionDependentOutputConfigVm(Services);
                        i.AssignModel(m);
                        inner.Add(i);
                    }
                }
            });
            ConnectOutputSub();
        }

        /// <summary>
        /// Does nothing when there is no subscription, so it can run before the first connect and
        /// again in Dispose.
        /// </summary>
        private void DisconnectOutputSub()
        {
            if (outputsConfigSub_ != null)
                outputsConfigSub_.Dispose();
            outputsConfigSub_ = null;
        }

        /// <summary>
        /// The true flag emits each child's current ModelObject on connect, so every reconnect
        /// rebuilds Model at once, on the calling thread rather than the dispatcher; the name is
        /// not touched because value edits do not change the count.
        /// </summary>
        private void ConnectOutputSub()
        {
            outputsConfigSub_ =
                outputsList_
                    .Connect()
                    .WhenValueChanged(x => x.ModelObject, true)
                    .Subscribe((_) =>
                    {
                        var outputs = new List<MachinePositionDependentOutputConfig>();
                        foreach (var o in outputsList_.Items)
                        {
                            outputs.Add(((MachinePositionDependentOutputConfigVm)o).Model);
                        }
                        Model = new MachinePositionDependentOutputsConfig(outputs);
                    });
        }
    }
    #endregion

    #region Probe outputs ...

    /// <summary>
    /// Edits a master probe input plus a list of GPIO probes; Model combines
    /// MasterProbeGpioVm.Model with the children's models.
    /// </summary>
    public class MachineProbeConfigVm :
        MachineEditableVmBase<MachineProbeConfig>,
        IHierarchicalVm
    {
        #region Hierarchical behavior ...

        private string hierarchicalName_;
        public string HierarchicalName
        {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }

        private readonly SourceList<IHierarchicalVm> probesList_ = new SourceList<IHierarchicalVm>();
        private readonly ReadOnlyObservableCollection<IHierarchicalVm> probesListRo_;
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => probesListRo_;

        private IHierarchicalVm selectedChild_;
        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        /// <summary>
        /// Created in the constructor, but it receives its model only on activation or through
        /// AssignModel.
        /// </summary>
        public MachineGpioConfigVm MasterProbeGpioVm { get; private set; }

        /// <summary>
        /// Replaced on every SyncProbesSourceList, like the output subscription in the class above.
        /// </summary>
        private IDisposable probesSub_;
        private bool disposed_;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    DisconnectProbesSub();
                    foreach (var child in probesList_.Items)
                    {
                        (child as IDisposable)?.Dispose();
                    }
                    cleanup_.Dispose();
                    probesList_.Dispose();
                }
                disposed_ = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private readonly System.Reactive.Disposables.CompositeDisposable cleanup_ = new System.Reactive.Disposables.CompositeDisposable();
        /// <summary>
        /// Unlike the outputs class, the bound subscription here only feeds Children; rebuilding
        /// Model is left to ConnectProbesSub and to the master-probe watch set up on activation.
        /// </summary>
        public MachineProbeConfigVm(EditingVmCommonServices services) :
            base(services)
        {
            // Init model
            Model = MachineProbeConfig.GetDefaultConfig();

            // master probe
            MasterProbeGpioVm = new MachineGpioConfigVm(Services);

            // Init list of children
            SyncProbesSourceList(Model.Probes);

            // Init list of probes from UI
            probesList_
                .Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Bind(out probesListRo_)
                .Subscribe()
                .DisposeWith(cleanup_);


            // Uses the child count from the default model, for example "Title (2)" for two default
            // probes.
            UpdateHierarchicalName();


            // On each activation the master view model is reloaded from Model. Skip(1) drops the
            // value emitted on subscribing, and Throttle waits for 500 ms without changes, so
            // three quick edits lead to one RebuildFromChildren on the dispatcher.
            this.WhenActivated(disposables =>
            {
                MasterProbeGpioVm.AssignModel(Model?.MasterProbeInput);
                this.WhenAnyValue(x => x.MasterProbeGpioVm.Model)
                        .Skip(1)
                        .Throttle(TimeSpan.FromMilliseconds(500))
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Subscribe(_ => RebuildFromChildren())
                        .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Null throws. The master input and the probes are loaded before base.AssignModel; the
        /// reconnect does not emit initial values, so no rebuild overwrites the model being
        /// assigned. The name is then refreshed for the new count.
        /// </summary>
        public override void AssignModel(MachineProbeConfig model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            MasterProbeGpioVm.AssignModel(model.MasterProbeInput);
            SyncProbesSourceList(model.Probes);
            // Make sure others are synced
            base.AssignModel(model);
            UpdateHierarchicalName();
        }

        /// <summary>
        /// Same disconnect, batched Edit and reconnect sequence as for outputs; null probes leaves
        /// the list empty.
        /// </summary>
        private void SyncProbesSourceList(IEnumerable<MachineGpioProbeConfig> probes)
        {
            DisconnectProbesSub();
            probesList_.Edit(inner =>
            {
                inner.Clear();
                if (probes != null)
                {
                    foreach (var m in probes)
                    {
                        var i = new MachineGpioProbeConfigVm(Services);
                        i.AssignModel(m);
                        inner.Add(i);
                    }
                }
            });
            ConnectProbesSub();
        }

        /// <summary>
        /// The false flag suppresses the initial values, so only later changes to a child's
        /// ModelObject cause a rebuild.
        /// </summary>
        private void ConnectProbesSub()
        {
            probesSub_ =
                probesList_
                    .Connect()
                    .WhenValueChanged(x => x.ModelObject, false)
                    .Subscribe((_) => RebuildFromChildren());
        }

        private void DisconnectProbesSub()
        {
            probesSub_?.Dispose();
            probesSub_ = null;
        }

        /// <summary>
        /// Skips children of another type or with a null Model; three children where one has no
        /// model give a config with two probes.
        /// </summary>
        private void RebuildFromChildren()
        {
            var probes = new List<MachineGpioProbeConfig>();
            foreach (var o in probesList_.Items)
            {
                if (o is MachineGpioProbeConfigVm outputVm && outputVm.Model != null)
                {
                    probes.Add(outputVm.Model);
                }
            }
            Model = new MachineProbeConfig(MasterProbeGpioVm.Model, probes);
            UpdateHierarchicalName();
        }

        private void UpdateHierarchicalName()
        {
            // A null Model gives an empty title, for example " (2)".
            HierarchicalName = $"{Model?.ComponentConfigTitle} ({probesList_.Count})";
        }
    }
    #endregion

    #region Remap config ...
    /// <summary>
    /// Mirrors the four remap fields into input view models and keeps both sides in step while
    /// activated; each edit builds a whole new MachineRemapConfig.
    /// </summary>
    public class MachineRemapConfigVm :
        MachineEditableVmBase<MachineRemapConfig>
    {
        /// <summary>
        /// Titles are translated once, from the default model, in the constructor.
        /// </summary>
        public TitledValueVm<string> RemapCommandVm { get; private set; }
        public TitledIntTextBoxVm ModalGroupVm { get; private set; }
        public TitledValueVm<string> NgcVm { get; private set; }
        public TitledValueVm<string> ArgSpecVm { get; private set; }

        public MachineRemapConfigVm(EditingVmCommonServices services) :
            base(services)
        {
            // start with default remap
            Model = MachineRemapConfig.GetDefaultConfig();

            // fill VMs from model
            RemapCommandVm = new TitledValueVm<string> { Title = Translator.Translate(Model.RemapCommand.Title) };
            // Accepts whole numbers from 0 to int.MaxValue.
            ModalGroupVm = new TitledIntTextBoxVm(Translator.Translate(Model.ModalGroup.Title), SchedulerProvider, Translator, 0, int.MaxValue);
            NgcVm = new TitledValueVm<string> { Title = Translator.Translate(Model.Ngc.Title) };
            ArgSpecVm = new TitledValueVm<string> { Title = Translator.Translate(Model.ArgSpec.Title) };

            // setup reaction to sync model and VMs
            this.WhenActivated(disposables =>
            {
                // Refreshes the inputs on every activation, since changes made while inactive are
                // not pushed to them.
                UpdateVmsWithConfig(Model);

                // wire up VM -> model updates
                this.WatchVmValue(SchedulerProvider, x => x.RemapCommandVm.Value, remapcmd =>
                {
                    // Writing the model into the inputs fires these watchers again; the equality
                    // check stops that echo from creating another model. The other three fields
                    // are copied from the current Model.
                    if (remapcmd == Model.RemapCommand.Value)
                        return;
                    Model = new MachineRemapConfig(remapcmd, Model.ModalGroup.Value, Model.Ngc.Value, Model.ArgSpec.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.NgcVm.Value, ngc =>
                {
                    if (ngc == Model.Ngc.Value)
                        return;
                    Model = new MachineRemapConfig(Model.RemapCommand.Value, Model.ModalGroup.Value, ngc, Model.ArgSpec.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.ArgSpecVm.Value, argspec =>
                {
                    if (argspec == Model.ArgSpec.Value)
                        return;
                    Model = new MachineRemapConfig(Model.RemapCommand.Value, Model.ModalGroup.Value, Model.Ngc.Value, argspec);
                }, disposables);

                // Watches the text box's parsed user input rather than a plain Value property.
                this.WatchVmValue(SchedulerProvider, x => x.ModalGroupVm.UserInput.Value, modalgroup =>
                {
                    if (modalgroup == Model.ModalGroup.Value)
                        return;
                    Model = new MachineRemapConfig(Model.RemapCommand.Value, modalgroup, Model.Ngc.Value, Model.ArgSpec.Value);
                }, disposables);

                // wire up model -> VMs updates
                this
                    .WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(config =>
                    {
                        // Also receives the models created by the watchers above; the equality
                        // checks there end the round trip.
                        UpdateVmsWithConfig(config);
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// A null config leaves the inputs unchanged.
        /// </summary>
        private void UpdateVmsWithConfig(MachineRemapConfig config)
        {
            if (config != null)
            {
                RemapCommandVm.Value = config.RemapCommand.Value;
                ModalGroupVm.SetValue(config.ModalGroup.Value);
                NgcVm.Value = config.Ngc.Value;
                ArgSpecVm.Value = config.ArgSpec.Value;
            }
        }

        /// <summary>
        /// Null throws. The inputs are updated directly so they show the new model even when the
        /// view model is not activated.
        /// </summary>
        public override void AssignModel(MachineRemapConfig model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Make sure others are synced
            base.AssignModel(model);
            UpdateVmsWithConfig(Model);
        }
    }

    #endregion
}
