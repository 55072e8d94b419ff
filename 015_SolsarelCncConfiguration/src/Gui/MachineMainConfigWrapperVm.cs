/*
 * Keeps a serialized holder in step with the machine main configuration edited under a top
 * hierarchical view model. When the wrapped child is a MachineMainConfigVm, its current Model and
 * each later one are written into ImmutableWrapper on the dispatcher. Hierarchy renames are
 * re-raised as this object's own HierarchicalName notifications. Disposing tears down both
 * subscriptions and the wrapped config view model.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineMainConfigWrapperVm : ReactiveObject, IDisposable
    {
        private readonly CompositeDisposable cleanup_;
        private bool disposed_;
        private readonly ISchedulerProvider schedulerProvider_;
        /// <summary>
        /// Stays null when the wrapped child is not a MachineMainConfigVm; MachineConfigVm then
        /// returns null and Dispose skips it.
        /// </summary>
        private readonly MachineMainConfigVm machineConfigVm_;

        public TopHierarchicalVm HierarchicalVm { get; }
        public IImmutableSerialized ImmutableWrapper { get; }
        public MachineMainConfigVm MachineConfigVm => machineConfigVm_;
        public string HierarchicalName => HierarchicalVm.HierarchicalName;

        public MachineMainConfigWrapperVm(ISchedulerProvider schedulerProvider, TopHierarchicalVm vm, IImmutableSerialized serialized)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            HierarchicalVm = vm ?? throw new ArgumentNullException(nameof(vm));
            ImmutableWrapper = serialized ?? throw new ArgumentNullException(nameof(serialized));

            cleanup_ = new CompositeDisposable();

            if (vm.WrappedChild is MachineMainConfigVm configVm)
            {
                machineConfigVm_ = configVm;

                // WhenAnyValue also emits the Model present at subscription, so the wrapper
                // receives the starting value as well as later edits; each write runs on the
                // dispatcher scheduler, not inline.
                this.WhenAnyValue(x => x.machineConfigVm_.Model)
                    .ObserveOn(schedulerProvider_.Dispatcher)
                    .Subscribe(x =>
                    {
                        ImmutableWrapper.ImmutableObject = x;
                    })
                    .DisposeWith(cleanup_);
            }

            // HierarchicalName only forwards HierarchicalVm's value, so without this relay
            // bindings on this object would never learn of a rename.
            this.WhenAnyValue(x => x.HierarchicalVm.HierarchicalName)
                .ObserveOn(schedulerProvider_.Dispatcher)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(HierarchicalName)))
                .DisposeWith(cleanup_);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed_ flag makes repeated calls do nothing; a call with disposing false only
        /// sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                    // The wrapper disposes the config view model it took from the child; the
                    // null-conditional covers the case where none was found.
                    machineConfigVm_?.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
