/*
 * Keeps an editable list of tool offset rows in step with a tool offset controller and sends user
 * edits back to it. Each activation rebuilds, from the controller, a cache of ToolOffsetVm keyed
 * by tool index and binds it to EditableVms. It then applies later controller adds and updates and
 * watches every row's Model for edits. While the controller is disabled the list is read-only and
 * edits are reverted; otherwise an edit that differs from the controller value becomes a
 * MachineToolOffsetCommand. The applyingFromController_ flag separates changes the view model
 * makes itself from user edits.
 */
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Offsets.Tooling.Gui;
using ReactiveUI;
using Serilog;

namespace Solsarel.Cnc.Machine.Offsets.Tooling.Gui
{
    public class ToolOffsetsVm : VmBase
    {
        /// <summary>
        /// When Allow() returns false, an edit is dropped instead of being sent to the controller.
        /// </summary>
        private    readonly FeedbackLoopGuard       loopGuard_ = new FeedbackLoopGuard("ToolOffsets", maximumCount : 50, windowMilliseconds: 2000);
        private readonly EditingVmCommonServices services_;

        private readonly IToolOffsetController toolOffsetController_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private DisposableKeyLocker disposableKeyLocker_;

        /// <summary>
        /// True while the cache is written from controller data, so the Model watcher ignores the
        /// resulting changes. Every writer resets it in a finally block, so an exception cannot
        /// leave user edits ignored.
        /// </summary>
        private bool applyingFromController_ = false;
        /// <summary>
        /// Starts read-only until the controller's enabled state is first applied on activation.
        /// </summary>
        private bool isReadOnly_             = true;

        private DynamicData.SourceCache<ToolOffsetVm, int> editableVms_;
        private static readonly ILogger log_ = Log.ForContext<ToolOffsetsVm>();
        private ReadOnlyObservableCollection<ToolOffsetVm> editableVmsRo_;

        public ReadOnlyObservableCollection<ToolOffsetVm> EditableVms => editableVmsRo_;

        public bool IsReadOnly
        {
            get => isReadOnly_;
            private set => this.RaiseAndSetIfChanged(ref isReadOnly_, value);
        }

        public string IndexTitle    => Translator.Translate("Index");
        public string PocketTitle   => Translator.Translate("Pocket");
        public string DiameterTitle => Translator.Translate("Diameter");
        public string DescriptionTitle => Translator.Translate("Description");

        private ToolOffsetVm selectedOffsetVm_;

        public ToolOffsetVm SelectedOffsetVm
        {
            get => selectedOffsetVm_;
            set => this.RaiseAndSetIfChanged(ref selectedOffsetVm_, value);
        }

        public ToolOffsetsVm(EditingVmCommonServices services,
            IToolOffsetController toolOffsetController,
            ICommandHandler<LockKeysCommand> keyLocker)
            : base(services?.SchedulerProvider, services?.Translator)
        {
            services_            = services ?? throw new ArgumentNullException(nameof(services));
            toolOffsetController_   = toolOffsetController ?? throw new ArgumentNullException(nameof(toolOffsetController));
            keyLocker_           = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));

            Title = Translator.Translate("Tool Offsets");

            // Keyed by IndexVm. AddOrUpdateVm assigns a model before adding a new row, so the key
            // is the tool index rather than the 0 that an empty row reports.
            editableVms_ = new DynamicData.SourceCache<ToolOffsetVm,int>(x => x.IndexVm); 

            this.WhenActivated(disposables =>
            {
                // StartWith applies the current enabled state at once instead of waiting for the
                // next change.
                toolOffsetController_.EnabledObs
                    .StartWith(toolOffsetController_.Enabled)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(enabled =>
                    {
                        IsReadOnly = !enabled;

                        if (!enabled) RestoreControllerValues();
                    })
                    .DisposeWith(disposables);

                var activationId = Guid.NewGuid();

                log_.Information("Tool offsets VM activated ActivationId={ActivationId} ControllerOffsetCount={OffsetCount}",
                    activationId, toolOffsetController_.Offsets.Count);

                Disposable.Create(() =>
                {
                    log_.Information("Tool offsets VM deactivated ActivationId={ActivationId}", activationId);
                }).DisposeWith(disposables);

                // The locker lives for one activation; LockKeys and UnlockKeys do nothing before
                // the first activation.
                disposableKeyLocker_ = new DisposableKeyLocker(keyLocker_).DisposeWith(disposables);

                // This initial fill runs without the applyingFromController_ flag, but the Model
                // watcher is subscribed later. The watcher's initial values then equal the
                // controller values in user units, so they are not sent back.
                editableVms_.Clear();

                editableVms_.Edit(innercache =>
                {
                    foreach (var offset in toolOffsetController_.Offsets.Items)
                    {
                        AddOrUpdateVm(innercache, offset);
                    }
                });

                toolOffsetController_.Offsets
                    .Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(changes =>
                    {
                        log_.Debug("Tool offsets controller changes received Count={Count}", changes.Count);
                        applyingFromController_ = true;

                        try
                        {
                            editableVms_.Edit(innercache =>
                            {
                                foreach (var change in changes)
                                {
                                    // Only Add and Update changes are applied; other change
                                    // reasons leave the cache as it is.
                                    if ((change.Reason == DynamicData.ChangeReason.Add)
                                        || (change.Reason == DynamicData.ChangeReason.Update))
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
                    }).DisposeWith(disposables);

                // EditableVms stays null until this binding runs on first activation.
                editableVms_.Connect()
                    .Bind(out editableVmsRo_)
                    .Subscribe().DisposeWith(disposables);

                // notifyOnInitialValue makes this fire for each row already in the cache as well
                // as for later Model replacements.
                editableVms_.Connect()
                    .WhenValueChanged(x => x.Model, notifyOnInitialValue:true)
                    .Subscribe(offset =>
                    {
                        if (applyingFromController_) return;

                        // With the controller disabled, any edit is overwritten by the
                        // controller's values instead of being sent.
                        if (!toolOffsetController_.Enabled)
                        {
                            RestoreControllerValues();
                            return; // Read-only;
                        }

                        if (!toolOffsetController_.Enabled) return;
                        // A row whose index the controller does not have is not sent.
                        var matchingOffset = toolOffsetController_.Offsets.Items.FirstOrDefault(x => x.Index == offset.Index);

                        if (matchingOffset == null) return;

                        // Compared in the user's distance and angle units, the same conversion
                        // AddOrUpdateVm uses, so a row still holding the loaded value is not
                        // echoed back.
                        if (offset == matchingOffset.GetInNewUnits(
                                services_.UnitDetailProvider.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Distance),
                                services_.UnitDetailProvider.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Angle)))
                            return;

                        if (!loopGuard_.Allow()) return;

                        log_.Information("Tool offset edit syncing to control ToolIndex={ToolIndex}", offset.Index);

                        // Sends the whole row, with the X, Y and Z axis flags set: offset, pocket,
                        // diameter and description.
                        toolOffsetController_.Execute(
                            new MachineToolOffsetCommand(offset.Index, Solsarel.Cnc.Machine.Pose.AxisPresenceFlags.X | Solsarel.Cnc.Machine.Pose.AxisPresenceFlags.Y | Solsarel.Cnc.Machine.Pose.AxisPresenceFlags.Z,
                                true, null, offset.Offset, offset.Pocket, offset.Diameter, offset.Description));
                    })
                    .DisposeWith(disposables);

            });
        }

        /// <summary>
        /// Writes every controller offset back into the rows under the flag. AddOrUpdateVm skips
        /// rows whose model already matches, so only edited rows are reassigned.
        /// </summary>
        private void RestoreControllerValues()
        {
            applyingFromController_ = true;

            try
            {
                editableVms_.Edit(cache =>
                {
                    foreach (var offset in toolOffsetController_.Offsets.Items)
                    {
                        AddOrUpdateVm(cache, offset);
                    }
                });
            }
            finally
            {
                applyingFromController_ = false;
            }
        }

        /// <summary>
        /// Example: if row 3 exists and its model equals controller offset 3 in user units, nothing
        /// is written. If the diameter differs, the row gets the converted model and AddOrUpdate
        /// emits an update for key 3. An index with no row creates a new row.
        /// </summary>
        private void AddOrUpdateVm(DynamicData.ISourceUpdater<ToolOffsetVm, int> innerCache, ToolOffset offset)
        {
            if (offset == null) return;

            ToolOffsetVm foundVm;
            var vmLookup = editableVms_.Lookup(offset?.Index ?? 1);

            if (vmLookup.HasValue)
            {
                foundVm = vmLookup.Value;
                if (foundVm.Model == offset.GetInNewUnits(
                        services_.UnitDetailProvider.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Distance),
                        services_.UnitDetailProvider.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Angle))) return;
            }
            else
            {
                foundVm = new ToolOffsetVm(services_);
            }

            foundVm.AssignModel(offset.GetInNewUnits(
                services_.UnitDetailProvider.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Distance),
                services_.UnitDetailProvider.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Angle)));

            innerCache.AddOrUpdate(foundVm);
        }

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
