/*
 * Edits the member component references of a base-components config through a LinkSelectionVm. It
 * also appears as a childless node in a hierarchy, named after the config title and its member
 * count. When the assigned keys change, Model is rebuilt as a new config of MachineConfigRef
 * values, and every Model change is written back into the selection on the dispatcher.
 * suppressRebuild_ blocks the rebuild while a config is being pushed into the selection, so that
 * write-back does not replace Model again.
 */
using DynamicData;
using Solsarel.Core.Gui;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineBaseComponentsConfigVm : MachineEditableVmBase<MachineBaseComponentsConfig>, IHierarchicalVm, IDisposable
    {
        public LinkSelectionVm Members { get; } = new LinkSelectionVm();
        public string HierarchicalName
        {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }
        /// <summary>
        /// Always null, because this node has no children.
        /// </summary>
        public ReadOnlyObservableCollection<IHierarchicalVm>? Children
        {
            get => null;
        }
        public IHierarchicalVm? SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        private bool disposed_ = false;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private string hierarchicalName_;
        private IHierarchicalVm? selectedChild_;
        /// <summary>
        /// True only while UpdateVmsWithConfig is pushing a config into Members.
        /// </summary>
        private bool suppressRebuild_ = false;

        public MachineBaseComponentsConfigVm(EditingVmCommonServices services) : base(services)
        {
            Model = MachineBaseComponentsConfig.GetDefaultConfig();

            // Subscribed once for the object's lifetime, not per activation; Dispose removes this
            // handler.
            Members.AssignedChanged += RebuildModel;
            
            UpdateVmsWithConfig(Model);
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                UpdateVmsWithConfig(Model);

                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(UpdateVmsWithConfig)
                    .DisposeWith(disposables);

            });
        }

        private void RebuildModel()
        {
            if (suppressRebuild_)
            {
                return;
            }
            // Each assigned key is wrapped in a MachineConfigRef, in the order Members.Assigned
            // yields them.
            Model = new MachineBaseComponentsConfig(Members.Assigned.Select(k => new MachineConfigRef(k)));
        }

        public override void AssignModel(MachineBaseComponentsConfig model)
        {
            if (null == model)
            {
                throw new ArgumentNullException(nameof(model));
            }

            base.AssignModel(model);

            UpdateVmsWithConfig(model);
        }

        private void UpdateVmsWithConfig(MachineBaseComponentsConfig? config)
        {
            if (null == config)
            {
                return;
            }

            suppressRebuild_ = true;
            try
            {
                Members.SetAssigned(config.Members.Select(r => r.Key.Value));
                // Example: a title "Base" with three members gives "Base (3)".
                HierarchicalName = $"{config.ComponentConfigTitle} ({config.Members.Count})";
            }
            finally
            {
                // The finally block clears the flag even if SetAssigned throws, so later selection
                // changes still rebuild Model.
                suppressRebuild_ = false;
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Removes the handler added in the constructor. The disposed_ check keeps a second call
        /// from removing it twice.
        /// </summary>
        public void Dispose()
        {
            if (!disposed_)
            {
                Members.AssignedChanged -= RebuildModel;
                cleanup_.Dispose();
                disposed_ = true;
            }
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
