/*
 * Lists a machine's auxiliary inputs as one hierarchy node whose children are editor VMs, one per
 * input, and keeps an immutable MachineAuxInputsConfig model in step with them. The inputs live in
 * a DynamicData SourceList. A pipeline on the dispatcher republishes that list as Children and, on
 * every add or remove, rebuilds Model and a title that carries the input count. A second,
 * replaceable subscription rebuilds Model whenever any child's model object changes. AssignModel
 * replaces the whole list, while AddInput and DeleteInput change it one item at a time.
 */
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core.Gui;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineAuxInputsConfigVm :
        MachineEditableVmBase<MachineAuxInputsConfig>,
        IHierarchicalVm,
        IDisposable
    {
        private bool disposed_ = false;
        private IDisposable inputsConfigSub_;

        /// <summary>
        /// AddInput takes input numbers from this counter.
        /// </summary>
        private int indexCounter_ = 0;

        #region IHierarchicalVm
        private string hierarchicalName_;
        public string HierarchicalName
        {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }

        private readonly ReadOnlyObservableCollection<IHierarchicalVm> inputsListRo_;
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => inputsListRo_;

        private IHierarchicalVm selectedChild_;
        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public ReactiveCommand<Unit, Unit> AddInput { get; private set; }
        public ReactiveCommand<Unit, Unit> DeleteInput { get; private set; }
        #endregion

        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        /// <summary>
        /// This list is the source of truth for the children, and Children is a read-only
        /// projection of it. Model rebuilds cast every item to MachineAuxInputConfigVm, so an item
        /// of any other type would throw there.
        /// </summary>
        private readonly SourceList<IHierarchicalVm> inputsList_ = new SourceList<IHierarchicalVm>();

        public MachineAuxInputsConfigVm(EditingVmCommonServices services) : base(services)
        {
            // Starting from the default config means Model and the child list are filled before
            // any AssignModel call.
            Model = MachineAuxInputsConfig.GetDefaultConfig();

            SyncInputsSourceList(Model.Inputs);
                 
            // The title is the config title followed by the count, so three inputs give " (3)" at
            // the end.
            HierarchicalName = Model?.ComponentConfigTitle + string.Format(" ({0})", inputsList_.Count);

            if (inputsList_.Count > 0) 
            {
               indexCounter_ = inputsList_.Items.Select(x => 
                   ((x as MachineAuxInputConfig)?.UserInputNumber.Value) ?? 0).Max();
            }

            // Every change set reaches this pipeline on the dispatcher. It updates Children,
            // rebuilds Model from the children's models in list order, and refreshes the count in
            // the title.
            inputsList_.Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Bind(out inputsListRo_)
                .Subscribe(_ =>
                {
                    var inputsConfigs = new List<MachineAuxInputConfig>();
                    foreach (var inputs in inputsList_.Items)
                    {
                        inputsConfigs.Add(((MachineAuxInputConfigVm)inputs).Model);
                    }
                    Model = new MachineAuxInputsConfig(inputsConfigs);
                    HierarchicalName = Model?.ComponentConfigTitle + string.Format(" ({0})", inputsList_.Count);
                })
                .DisposeWith(cleanup_);
                
            // C# evaluates arguments left to right. With indexCounter_ at 2, the first argument is
            // 2 and the counter becomes 3, so the GPIO config and the last argument both get 3.
            AddInput = ReactiveCommand.Create(() =>
            {
                var input = new MachineAuxInputConfigVm(Services);
                input.AssignModel(new MachineAuxInputConfig(indexCounter_++,
                    new MachineGpioConfig(indexCounter_, false, false, string.Empty), indexCounter_));
                inputsList_.Add(input);
            }).DisposeWith(cleanup_);

            // Delete is enabled only while a child is selected.
            var canRemove = this.WhenAnyValue(x => x.SelectedChild)
                .Select(x => x != null)
                .ObserveOn(SchedulerProvider.Dispatcher);

            DeleteInput = ReactiveCommand.Create(() =>
            {
                // The selected child is removed by value, and nothing is removed if it is not in
                // the list. SelectedChild keeps its value afterwards.
                inputsList_.Remove(selectedChild_ as MachineAuxInputConfigVm);
            }, canRemove).DisposeWith(cleanup_);
        }

        public override void AssignModel(MachineAuxInputsConfig model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The list is rebuilt before base.AssignModel stores the model. The list pipeline then
            // rebuilds Model again from the new children on the dispatcher.
            SyncInputsSourceList(model.Inputs);

            base.AssignModel(model);
        }

        private void SyncInputsSourceList(IEnumerable<MachineAuxInputConfig> inputs)
        {
            // The per-child watcher is torn down before the list is rewritten and attached again
            // afterwards. Edit applies the clear and refill as one change set, and null inputs
            // leave the list empty.
            DisconnectInputSub();
                      
            inputsList_.Edit(inner =>
            {
                inner.Clear();
                if (inputs != null)
                {
                    foreach (var input in inputs)
                    {
                        var inputVm = new MachineAuxInputConfigVm(Services);
                        inputVm.AssignModel(input);
                        inner.Add(inputVm);
                    }
                }
            });

            ConnectInputSub();
        }

        /// <summary>
        /// Calling this repeatedly has no further effect, because a null subscription is skipped
        /// and the field ends up null either way.
        /// </summary>
        private void DisconnectInputSub()
        {
            if (inputsConfigSub_ != null)
            {
                inputsConfigSub_.Dispose();
            }

            inputsConfigSub_ = null;
        }

        private void ConnectInputSub()
        {
            // With the initial-value flag set, attaching emits once per existing child, so Model
            // is rebuilt at once and again whenever a child's ModelObject changes. Unlike the list
            // pipeline, this path does not update the title.
            inputsConfigSub_ = inputsList_.Connect()
                .WhenValueChanged(x => x.ModelObject, true)
                .Subscribe(_ =>
                {
                    var inputsConfigs = new List<MachineAuxInputConfig>();
                    foreach (var inputs in inputsList_.Items)
                    {
                        inputsConfigs.Add(((MachineAuxInputConfigVm)inputs).Model);
                    }

                    Model = new MachineAuxInputsConfig(inputsConfigs);
                });
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposed_ turns repeated calls into no-ops. Teardown runs in this order: the per-child
        /// watcher, each child that implements IDisposable, the pipeline and commands in cleanup_,
        /// and the source list last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    DisconnectInputSub();
                    foreach(var input in inputsList_.Items)
                    {
                        (input as IDisposable)?.Dispose();
                    }
                    cleanup_.Dispose();
                    inputsList_.Dispose();
                }

                disposed_ = true;
            }
        }
        #endregion
    }
}
