/*
 * Edits the machine's axis list as a tree node whose children are per-axis view models kept in a
 * DynamicData source list. Any add, remove or reset of that list rebuilds Model from the
 * children's models in list order and refreshes the label, which shows the title and the axis
 * count. A separate per-child watcher rebuilds Model when a child's model object changes. AddAxis
 * appends an axis numbered one past the highest existing index, and DeleteAxis removes the
 * selected child.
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
    public class MachineAxesConfigVm : MachineEditableVmBase<MachineAxesConfig>, IHierarchicalVm {
        private bool disposed_ = false;
        private IDisposable? axisConfigSub_;
        /// <summary>
        /// Index handed out by the last AddAxis; it is recomputed from the children on each add,
        /// and keeps its previous value, 0 on a fresh instance, when the list is empty.
        /// </summary>
        private int indexCounter_;
        private string hierarchicalName_;
        public string HierarchicalName {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_!, value);
        }

        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        /// <summary>
        /// Every item is expected to be a MachineAxisConfigVm, since both rebuild handlers cast
        /// each item to that type.
        /// </summary>
        private readonly SourceList<IHierarchicalVm> axesList_ = new SourceList<IHierarchicalVm>();
        private readonly ReadOnlyObservableCollection<IHierarchicalVm> axesListRo_;
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => axesListRo_;
        
        private IHierarchicalVm? selectedChild_;
        public IHierarchicalVm? SelectedChild {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddAxis { get; private set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeleteAxis { get; private set; }

        public MachineAxesConfigVm(EditingVmCommonServices services) : base(services) {
            Model = MachineAxesConfig.GetDefaultConfig();
            SyncAxesSourceList(Model.Axes);
            // The label is set directly here because the Bind subscription that normally refreshes
            // it is created afterwards.
            HierarchicalName = $"{Model?.ComponentConfigTitle} ({axesList_.Count})";

            // Runs on the dispatcher for every change set, including the initial items, keeping
            // Children in step and replacing Model with a config built from the children; e.g.
            // after deleting one of three axes the label ends in '(2)'.
            axesList_.Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Bind(out axesListRo_)
                .Subscribe(_ => {
                    // update Model.Axes from the axesList_
                    var newAxes = new List<MachineAxisConfig>();
                    foreach(var x in axesList_.Items) {
                        newAxes.Add(((MachineAxisConfigVm)x).Model);
                    }
                    Model = new MachineAxesConfig(newAxes);
                    HierarchicalName = $"{Model?.ComponentConfigTitle} ({axesList_.Count})";
                })
                .DisposeWith(cleanup_);

            AddAxis = ReactiveCommand.Create(
                () => {
                    // The next index is one past the highest existing Index, with non-axis models
                    // counting as 0; e.g. indices 0, 1 and 4 give 5. With no axes, the counter is
                    // reused as it stands.
                    if (axesList_.Count > 0) {
                        indexCounter_ = axesList_.Items.Select(x => {
                            if (x.ModelObject is MachineAxisConfig c) {
                                return c.Index.Value;
                            }
                            return 0;
                        }).Max() + 1;
                    }

                    var newAxisVm = new MachineAxisConfigVm(Services);
                    // Copies the fresh view model's default settings into a new axis config,
                    // overriding only the index, the string argument with empty text and the
                    // render role with None.
                    newAxisVm.AssignModel(new MachineAxisConfig(
                        indexCounter_,
                        newAxisVm.Model.Coordinate.Value,
                        newAxisVm.Model.AxisType.Value,
                        newAxisVm.Model.FollowingError.Value,
                        newAxisVm.Model.MinFollowingError.Value,
                        newAxisVm.Model.MinLimit.Value,
                        newAxisVm.Model.MaxLimit.Value,
                        newAxisVm.Model.AllowMinLimitOverride.Value,
                        newAxisVm.Model.AllowMaxLimitOverride.Value,
                        newAxisVm.Model.MaxVelocity.Value,
                        newAxisVm.Model.MaxAcceleration.Value,
                        newAxisVm.Model.MaxJerk.Value,
                        newAxisVm.Model.AllowTrajParamOverride.Value,
                        newAxisVm.Model.JogRequiredHomeAxes.Value,
                        newAxisVm.Model.FakeAxis.Value,
                        newAxisVm.Model.InvertedAxis.Value,
                        newAxisVm.Model.HomingConfig,
                        newAxisVm.Model.EnableGpio,
                        newAxisVm.Model.FaultGpio,
                        newAxisVm.Model.PositiveLimitGpio,
                        newAxisVm.Model.NegativeLimitGpio,
                        newAxisVm.Model.StepgenConfig,
                        newAxisVm.Model.TandemEnableGpio,
                        newAxisVm.Model.TandemStepgenConfig,
                        newAxisVm.Model.EthercatAxisConfig,
                        newAxisVm.Model.InertiaTable,
                        string.Empty,
                        AxisRenderRole.None));
                    // Adding raises a list change, which rebuilds Model and the label.
                    axesList_.Add(newAxisVm);
                })
                .DisposeWith(cleanup_);
            var selectionNotNull = this
                .WhenAnyValue(x => x.SelectedChild)
                .Select(x => x != null)
                .ObserveOn(SchedulerProvider.Dispatcher);
            // Enabled only while SelectedChild is non-null; removing the selection triggers the
            // same rebuild.
            DeleteAxis = ReactiveCommand.Create(
                    () => {
                        axesList_.Remove((selectedChild_ as MachineAxisConfigVm)!);
                    },
                    selectionNotNull)
                .DisposeWith(cleanup_);
        }

        /// <summary>
        /// Rejects null and rebuilds the children from the model's axes before passing the model to
        /// the base class; the label follows from the resulting list change.
        /// </summary>
        public override void AssignModel(MachineAxesConfig model) {
            if (model == null) throw new ArgumentNullException(nameof(model));
            SyncAxesSourceList(model.Axes);
            base.AssignModel(model);
        }

        private void SyncAxesSourceList(IEnumerable<MachineAxisConfig>? axes) {
            // The child watcher is dropped before the reset and reattached afterwards, so it
            // follows the new child view models.
            DisconnectAxisSub();
            axesList_.Edit(inner =>
            {
                inner.Clear();
                if (axes != null) {
                    foreach (var axis in axes) {
                        var vm = new MachineAxisConfigVm(Services);
                        vm.AssignModel(axis);
                        inner.Add(vm);
                    }
                }
            });
            ConnectAxisSub();
        }

        private void DisconnectAxisSub() {
            axisConfigSub_?.Dispose();
            axisConfigSub_ = null;
        }

        private void ConnectAxisSub() {
            // Rebuilds Model when any child's ModelObject changes, and for children as they are
            // added; the count is unchanged, so the label is left as it is.
            axisConfigSub_ = axesList_.Connect().WhenValueChanged(x => x.ModelObject).Subscribe(_ => {
                var newAxes = new List<MachineAxisConfig>();
                foreach(var x in axesList_.Items) {
                    newAxes.Add(((MachineAxisConfigVm)x).Model);
                }
                Model = new MachineAxesConfig(newAxes);
            });
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent through disposed_: disposes the child watcher, each disposable child, the
        /// commands and bind subscription held in cleanup_, and then the source list.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!disposed_) {
                if (disposing) {
                    DisconnectAxisSub();
                    foreach (var item in axesList_.Items) {
                        (item as IDisposable)?.Dispose();
                    }
                    cleanup_.Dispose();
                    axesList_.Dispose();
                }
                disposed_ = true;
            }
        }
    }
}
