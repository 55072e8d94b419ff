/*
 * Shows the controller's work offsets as editable rows in user units, keyed and sorted by offset
 * index. Controller changes are copied into the rows while applyingFromController_ is set, so the
 * row-edit subscription ignores them. Edits typed into a row are sent back only when the
 * controller is enabled, the value differs from the controller's converted value, and the loop
 * guard allows it. While the controller is disabled the rows are read-only, and any edit is
 * replaced by the controller's values.
 */
using System;
using System.Reactive.Concurrency;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Gui.Infrastructure.Toolbar;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Pose;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Translation;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using Serilog;

namespace Solsarel.Cnc.Machine.Offsets.Work.Gui
{
    public class WorkOffsetsVm : VmBase
    {
        private static readonly ILogger log_ = Log.ForContext<WorkOffsetsVm>();

        private readonly EditingVmCommonServices services_;
        private readonly IWorkOffsetController workOffsetController_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private DisposableKeyLocker disposableKeyLocker_;
        /// <summary>
        /// Set only around row updates that come from the controller; while it is true the
        /// Model-change subscription sends nothing back.
        /// </summary>
        private bool applyingFromController_;
        /// <summary>
        /// Built with maximumCount 50 and a 2000 ms window; an edit is sent only when Allow returns
        /// true.
        /// </summary>
        private readonly FeedbackLoopGuard loopGuard_;

        private SourceCache<WorkOffsetVm, int> editableVms_;
        private ReadOnlyObservableCollection<WorkOffsetVm> editableVmsRo_;
        public ReadOnlyObservableCollection<WorkOffsetVm> EditableVms => editableVmsRo_;

        private bool isReadOnly_;
        public bool IsReadOnly
        {
            get => isReadOnly_;
            private set => this.RaiseAndSetIfChanged(ref isReadOnly_, value);
        }

        public AxisPresenceFlags ActiveAxes => workOffsetController_.ActiveAxes;

        public string IndexTitle => Translator.Translate("Index");

        private WorkOffsetVm selectedOffsetVm_;
        public WorkOffsetVm SelectedOffsetVm
        {
            get => selectedOffsetVm_;
            set => this.RaiseAndSetIfChanged(ref selectedOffsetVm_, value);
        }


        public WorkOffsetsVm(EditingVmCommonServices services,
            IWorkOffsetController workOffsetController,
            ICommandHandler<LockKeysCommand> keyLocker)
            : base(services?.SchedulerProvider, services?.Translator)
        {
            services_ = services ?? throw new ArgumentNullException(nameof(services));
            workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            loopGuard_ = new FeedbackLoopGuard("WorkOffsets", maximumCount: 50, windowMilliseconds: 2000);
            // Rows start read-only until the first enabled value arrives on activation.
            isReadOnly_ = true;

            Title = Translator.Translate("Work Offsets");

            // Rows are keyed by offset index, as the tool offset rows are.
            editableVms_ = new SourceCache<WorkOffsetVm, int>(x => x.IndexVm);

            this.WhenActivated(disposables =>
            {
                // StartWith supplies the current state at once, so IsReadOnly is right before
                // EnabledObs first emits.
                workOffsetController_.EnabledObs
                    .StartWith(workOffsetController_.Enabled)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(enabled =>
                    {
                        IsReadOnly = !enabled;
                        // Turning the controller off discards pending row edits by reloading the
                        // controller's values.
                        if (!enabled) RestoreControllerValues();
                    })
                    .DisposeWith(disposables);

                // A new key locker is made on each activation and disposed when the view
                // deactivates.
                disposableKeyLocker_ = new DisposableKeyLocker(keyLocker_).DisposeWith(disposables);

                // Each activation rebuilds the rows from the controller's current offsets.
                editableVms_.Clear();
                RestoreControllerValues();

                workOffsetController_.Offsets
                    .Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(changes =>
                    {
                        // The finally block clears the flag even if a row update throws, so later
                        // user edits are not silently ignored.
                        applyingFromController_ = true;
                        try
                        {
                            editableVms_.Edit(innercache =>
                            {
                                foreach (var change in changes)
                                {
                                    // Only additions and updates are copied; a removal from the
                                    // controller leaves its row in place.
                                    if (change.Reason == ChangeReason.Add || change.Reason == ChangeReason.Update)
                                    {
                                        AddOrUpdateVm(innercache, change.Current);
                                    }
                                }
                            });
                        }
                        finally
                        {
                            applyingFromController_ = false;
                        }
                    })
                    .DisposeWith(disposables);

                // Bind assigns a new collection on each activation, hence the PropertyChanged for
                // EditableVms just after.
                editableVms_.Connect()
                    .Sort(SortExpressionComparer<WorkOffsetVm>.Ascending(x => x.IndexVm))
                    .Bind(out editableVmsRo_)
                    .Subscribe()
                    .DisposeWith(disposables);
                this.RaisePropertyChanged(nameof(EditableVms));

                // A row edit is sent to the controller as the new value of the active axes of
                // that offset; controller echoes and unchanged values are not sent.
                editableVms_.Connect()
                    .WhenValueChanged(x => x.Model, notifyOnInitialValue: true)
                    .Subscribe(offset =>
                    {
                        // The initial value emitted for each row and every controller-driven
                        // update stop here.
                        if (applyingFromController_ || offset == null) return;

                        if (!workOffsetController_.Enabled)
                        {
                            RestoreControllerValues();
                            return;
                        }

                        var matchingOffset = workOffsetController_.GetIndexedOffset(offset.Index);
                        if (matchingOffset == null) return;

                        // An edit equal to the controller's value after unit conversion is an echo
                        // or a no-op, so nothing is sent.
                        if (offset == matchingOffset.GetInNewUnits(
                                services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear),
                                services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Angular)))
                            return;

                        if (!loopGuard_.Allow()) return;

                        log_.Information("Work offset edit syncing to control OffsetIndex={OffsetIndex}", offset.Index);
                        // Sends the row's offset for all active axes with attachment id -1.
                        workOffsetController_.Execute(
                            new MachineWorkOffsetCommand(offset.Index, workOffsetController_.ActiveAxes, -1, offset.Offset));
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Copies every controller offset into the rows with the echo flag set, so the resulting
        /// Model changes are not sent back.
        /// </summary>
        private void RestoreControllerValues()
        {
            applyingFromController_ = true;
            try
            {
                editableVms_.Edit(cache =>
                {
                    foreach (var item in workOffsetController_.Offsets.Items)
                    {
                        AddOrUpdateVm(cache, item);
                    }
                });
            }
            finally
            {
                applyingFromController_ = false;
            }
        }

        /// <summary>
        /// Converts the controller offset to the user's linear and angular units and stores it in
        /// the row for its index, creating the row if none exists. An existing row whose model
        /// already equals the converted value is left untouched, so no Model change is raised.
        /// </summary>
        private void AddOrUpdateVm(ISourceUpdater<WorkOffsetVm, int> innerCache, WorkOffset offset)
        {
            if (offset == null)
            {
                return;
            }

            WorkOffsetVm vm;
            var findVm = editableVms_.Lookup(offset?.Index ?? 1);
            if (findVm.HasValue)
            {
                vm = findVm.Value;
                var userUnits = vm.Model;
                var controllerUnits = offset.GetInNewUnits(services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear),
                    services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Angular));
                if (userUnits == controllerUnits)
                {
                    return;
                }
            }
            else
            {
                vm = new WorkOffsetVm(services_);
            }

            vm.AssignModel(offset.GetInNewUnits(services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear),
                services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Angular)));
            // Because the cache key is IndexVm, AddOrUpdate replaces the row with the same offset
            // index rather than adding a duplicate.
            innerCache.AddOrUpdate(vm);
        }

        /// <summary>
        /// Does nothing before the first activation, since the locker is created in WhenActivated.
        /// </summary>
        public void LockKeys()
        {
            disposableKeyLocker_?.Lock();
        }

        public void UnlockKeys()
        {
            disposableKeyLocker_?.Unlock();
        }
    }
}
