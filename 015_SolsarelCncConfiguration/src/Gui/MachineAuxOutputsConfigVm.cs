/*
 * Edits a list of auxiliary output configurations, plus an optional group and value pair, as a
 * tree node whose children are per-output view models. The children live in a DynamicData source
 * list. Any add, remove or reset of that list rebuilds Model from the children's models, and a
 * separate per-child watcher rebuilds Model when a child's model object changes. The option group
 * and value text fields feed Model only while the view is activated, and HierarchicalName is
 * recomputed after these changes so the tree label shows the group and the child count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Core.Gui;
using Solsarel.Cnc.Configuration;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui {
    public class MachineAuxOutputsConfigVm : MachineEditableVmBase<MachineAuxOutputsConfig>, IHierarchicalVm {
        private bool disposed_ = false;
        private IDisposable? outputsConfigSub_;
        /// <summary>
        /// Holds the highest UserOutputNumber found at construction, or 0 if there are none, and is
        /// advanced on each AddOutput; it is not recomputed when outputs are deleted or a model is
        /// assigned.
        /// </summary>
        private int indexCounter_;
        private string hierarchicalName_;
        public string HierarchicalName {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_!, value);
        }

        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        /// <summary>
        /// Mutable source of the children; every item is expected to be a MachineAuxOutputConfigVm,
        /// since both rebuild handlers cast each item to that type.
        /// </summary>
        private readonly SourceList<IHierarchicalVm> outputsList_ = new SourceList<IHierarchicalVm>();
        private readonly ReadOnlyObservableCollection<IHierarchicalVm> outputsListRo_;
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => outputsListRo_;
        
        private IHierarchicalVm? selectedChild_;
        public IHierarchicalVm? SelectedChild {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddOutput { get; private set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeleteOutput { get; private set; }
        public TitledValueVm<string> OptionGroupVm { get; private set; }
        public TitledValueVm<string> OptionValueVm { get; private set; }

        public MachineAuxOutputsConfigVm(EditingVmCommonServices services) : base(services) {
            Model = MachineAuxOutputsConfig.GetDefaultConfig();
            OptionGroupVm = new TitledValueVm<string> {
                Title = Translator.Translate("Option Group")
            };
            OptionValueVm = new TitledValueVm<string> {
                Title = Translator.Translate("Option Value")
            };

            // The children are created before the Bind subscription below exists; the bound
            // collection receives these items as the initial change set when Connect is
            // subscribed.
            SyncOutputsSourceList(Model.Outputs);
            UpdateHierarchicalName();

            if (outputsList_.Count > 0) {
                // Maximum of the children's user output numbers, counting any non-output model as
                // 0; e.g. numbers 1, 2 and 5 give 5.
                indexCounter_ = outputsList_.Items.Select(x => {
                    if (x.ModelObject is MachineAuxOutputConfig c) {
                        return c.UserOutputNumber.Value;
                    }
                    return 0;
                }).Max();
            }

            // Runs on the dispatcher for every change set, including the initial one, so Children
            // stays in step with the list and Model is replaced by a config built from the
            // children in list order, keeping the current option group and value.
            outputsList_.Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Bind(out outputsListRo_)
                .Subscribe(_ => {
                    // update Model.Outputs from the outputsList_
                    var newOutputs = new List<MachineAuxOutputConfig>();
                    foreach(var x in outputsList_.Items) {
                        newOutputs.Add(((MachineAuxOutputConfigVm)x).Model);
                    }
                    Model = new MachineAuxOutputsConfig(newOutputs, Model?.OptionGroup, Model?.OptionValue);
                    UpdateHierarchicalName();
                })
                .DisposeWith(cleanup_);

            // The option fields are loaded from Model on each activation, and their watchers live
            // only until deactivation through the supplied disposables.
            this.WhenActivated(disposables => {
                OptionGroupVm.Value = Model?.OptionGroup ?? string.Empty;
                OptionValueVm.Value = Model?.OptionValue ?? string.Empty;

                this.WatchVmValue(SchedulerProvider, x => x.OptionGroupVm.Value, raw => {
                    // Blank or whitespace-only input is stored as null and other input is trimmed;
                    // e.g. '  A ' becomes 'A'. When the result equals the current value Model is
                    // left alone, so a write-back from AssignModel, where null shows as an empty
                    // field that maps back to null, does not produce a new config.
                    var newVal = string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
                    if (newVal == Model.OptionGroup) return;
                    Model = new MachineAuxOutputsConfig(Model.Outputs, newVal, Model.OptionValue);
                    UpdateHierarchicalName();
                }, disposables);
                
                this.WatchVmValue(SchedulerProvider, x => x.OptionValueVm.Value, raw => {
                    var newVal = string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
                    if (newVal == Model.OptionValue) return;
                    Model = new MachineAuxOutputsConfig(Model.Outputs, Model.OptionGroup, newVal);
                    UpdateHierarchicalName();
                }, disposables);
            });

            // Builds a new child from a fresh output view model, numbering it from indexCounter_
            // with the Direct emergency policy, then adds it; the list change triggers the rebuild
            // of Model and of the label.
            AddOutput = ReactiveCommand.Create(
                () => {
                    var newOutputVm = new MachineAuxOutputConfigVm(Services);
                    var newOutput = new MachineAuxOutputConfig(
                        indexCounter_++,
                        new MachineGpioConfig(indexCounter_, true, false, string.Empty),
                        new MachineGpioConfig(indexCounter_, false, false, string.Empty),
                        indexCounter_,
                        null,
                        MachineDeviceOutputEmergencyPolicy.Direct,
                        false,
                        null, null, null, null);
                    newOutputVm.AssignModel(newOutput);
                    outputsList_.Add(newOutputVm);
                })
                .DisposeWith(cleanup_);
            // DeleteOutput can run only while a child is selected.
            var selectionNotNull = this
                .WhenAnyValue(x => x.SelectedChild)
                .Select(x => x != null)
                .ObserveOn(SchedulerProvider.Dispatcher);
            DeleteOutput = ReactiveCommand.Create(
                    () => {
                        // Removing the selection raises a list change, so Model and the label are
                        // rebuilt without the removed output.
                        outputsList_.Remove((selectedChild_ as MachineAuxOutputConfigVm)!);
                    },
                    selectionNotNull)
                .DisposeWith(cleanup_);
        }

        /// <summary>
        /// Rejects null, then replaces every child with a new view model per output before handing
        /// the model to the base class; the option fields are then refreshed from the model, with
        /// null shown as empty text.
        /// </summary>
        public override void AssignModel(MachineAuxOutputsConfig model) {
            if (model == null) throw new ArgumentNullException(nameof(model));
            SyncOutputsSourceList(model.Outputs);
            base.AssignModel(model);
            if (OptionGroupVm != null) OptionGroupVm.Value = model.OptionGroup ?? string.Empty;
            if (OptionValueVm != null) OptionValueVm.Value = model.OptionValue ?? string.Empty;
            UpdateHierarchicalName();
        }

        private void UpdateHierarchicalName() {
            // The suffix appears only when a group is set; e.g. title T, group Mode, value On and
            // two children give 'T [Mode=On] (2)', and without a group 'T (2)'.
            string groupSuffix = string.IsNullOrEmpty(Model?.OptionGroup) 
                ? string.Empty 
                : $" [{Model.OptionGroup}={Model.OptionValue}]";
            HierarchicalName = $"{Model?.ComponentConfigTitle}{groupSuffix} ({outputsList_.Count})";
        }

        private void SyncOutputsSourceList(IEnumerable<MachineAuxOutputConfig>? outputs) {
            // The per-child watcher is dropped before the reset and created again afterwards, so
            // it tracks the new child view models and not the cleared ones.
            DisconnectOutputSub();
            outputsList_.Edit(inner =>
            {
                inner.Clear();
                if (outputs != null) {
                    foreach (var output in outputs) {
                        var vm = new MachineAuxOutputConfigVm(Services);
                        vm.AssignModel(output);
                        inner.Add(vm);
                    }
                }
            });
            ConnectOutputSub();
        }

        private void DisconnectOutputSub() {
            outputsConfigSub_?.Dispose();
            outputsConfigSub_ = null;
        }

        private void ConnectOutputSub() {
            // Fires when any child's ModelObject changes, and for children as they are added, and
            // rebuilds Model from all children; the child count is unchanged, so the label is not
            // recomputed here.
            outputsConfigSub_ = outputsList_.Connect().WhenValueChanged(x => x.ModelObject).Subscribe(_ => {
                var newOutputs = new List<MachineAuxOutputConfig>();
                foreach(var x in outputsList_.Items) {
                    newOutputs.Add(((MachineAuxOutputConfigVm)x).Model);
                }
                Model = new MachineAuxOutputsConfig(newOutputs, Model?.OptionGroup, Model?.OptionValue);
            });
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by disposed_, so repeat calls do nothing; tears down the child watcher, each
        /// disposable child, the commands and bind subscription held in cleanup_, and finally the
        /// source list.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!disposed_) {
                if (disposing) {
                    DisconnectOutputSub();
                    foreach (var item in outputsList_.Items) {
                        (item as IDisposable)?.Dispose();
                    }
                    cleanup_.Dispose();
                    outputsList_.Dispose();
                }
                disposed_ = true;
            }
        }
    }
}
