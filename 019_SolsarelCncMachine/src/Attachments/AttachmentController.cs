/*
 * Keeps a cache of attachment parameter sets, keyed by attachment index, and keeps their offsets
 * in step with the tool offsets held by the tool offset controller. Attachment index n maps to
 * tool number 41 + n. Tool offset changes come back into the cache through a subscription made in
 * the constructor. Settings commands go out through Execute, which converts units, updates the
 * cache and sends tool offset commands. When a command asks for the offset to be measured, the
 * tool offset is set first and then read back, so the cache stores the value the tool controller
 * now holds.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Command;
using Solsarel.Core.Units;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using ReactiveUI;
using DynamicData;

namespace Solsarel.Cnc.Machine.Attachments
{

    public class AttachmentController : ReactiveObject,
        ICommandHandler<MachineAttachmentSettingCommand>, IDisposable
    {

        /// <summary>
        /// Tool numbers 41 through 55 belong to attachments: attachment index 0 maps to tool 41,
        /// and index 14 maps to tool 55.
        /// </summary>
        private const int ATT_TOOL_NUM_MIN = 41;
        private const int ATT_TOOL_NUM_MAX = 55;

        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private bool disposed_;

        /// <summary>
        /// These are static so that other classes, such as AttachmentHalController, can test
        /// whether a tool number is an attachment tool without holding an instance.
        /// </summary>
        public static int MinimumToolIndex { get; } = ATT_TOOL_NUM_MIN;
        public static int MaximumToolIndex { get; } = ATT_TOOL_NUM_MAX;

        // Machine-level internal state
        private readonly UnitDetail machineLinearUnits_;
        private readonly IToolOffsetController toolHandler_;
        private readonly IIndexedOffsetProvider<WorkOffset> workOffsetProvider_;

        // Config-part
        private readonly Dictionary<int, MachineAttachmentConfig> configByIndex_;

        /// <summary>
        /// Both the enabled state and its stream come straight from the tool offset controller.
        /// </summary>
        public bool Enabled => toolHandler_.Enabled;
        public IObservable<bool> EnabledObs => toolHandler_.EnabledObs;

        private string defaultAttachmentName_ = "Laser Pointer";
        public string DefaultAttachmentName
        {
            get => defaultAttachmentName_;
            set => this.RaiseAndSetIfChanged(ref defaultAttachmentName_, value);
        }

        /// <summary>
        /// The cache is keyed by attachment index, so adding params whose index is already present
        /// replaces the earlier entry instead of adding a second one.
        /// </summary>
        private readonly SourceCache<AttachmentParams, int> attachmentCache_ =
            new SourceCache<AttachmentParams, int>(x => x.Index.Value);
        public IObservableCache<AttachmentParams, int> Attachments =>
            attachmentCache_.AsObservableCache();

        /// <summary>
        /// The three dependencies must not be null. Both sequences are optional, and a null
        /// sequence leaves the matching collection empty.
        /// </summary>
        public AttachmentController(
            UnitDetail machineLinearUnits,
            IToolOffsetController toolHandler,
            IIndexedOffsetProvider<WorkOffset> workOffsetProvider,
            IEnumerable<MachineAttachmentConfig> configAttachments = null,
            IEnumerable<AttachmentParams> attachments = null
        )
        {
            this.machineLinearUnits_ = machineLinearUnits
                ?? throw new ArgumentNullException(nameof(machineLinearUnits));
            this.toolHandler_ = toolHandler
                ?? throw new ArgumentNullException(nameof(toolHandler));
            this.workOffsetProvider_ = workOffsetProvider
                ?? throw new ArgumentNullException(nameof(workOffsetProvider));

            this.configByIndex_ = new Dictionary<int, MachineAttachmentConfig>();
            if (configAttachments != null)
            {
                foreach (var a in configAttachments)
                {
                    // Null configs are skipped. A later config with the same index overwrites an
                    // earlier one.
                    if (a != null)
                        configByIndex_[a.Index.Value] = a;
                }
            }

            if (attachments != null)
            {
                foreach (var a in attachments)
                {
                    // Attachments without an offset are stored unchanged, because Normalize reads
                    // the offset's units. Attachments with an offset are first converted to
                    // machine linear units.
                    attachmentCache_.AddOrUpdate(
                        (a.Offset.Value != null) ? Normalize(a) : a);
                }
            }

            // observe attachment tool offsets
            toolHandler_.Offsets.Connect().Subscribe(changes =>
            {
                // Every change in one batch is applied inside a single Edit, so cache subscribers
                // see one change set for each batch of tool offset changes.
                attachmentCache_.Edit(inner =>
                {
                    foreach (var change in changes)
                    {
                        // Only Add, Update and Refresh carry a current offset to copy. Removals
                        // leave the cached attachment as it is.
                        if ((change.Reason != ChangeReason.Add)
                            && (change.Reason != ChangeReason.Update)
                            && (change.Reason != ChangeReason.Refresh))
                            continue;

                        // Turns the tool number back into an attachment index. For example, tool
                        // 43 gives index 2. Tools below 41 give a negative index and are ignored.
                        int attIndex = change.Current.Index - ATT_TOOL_NUM_MIN;
                        if (attIndex < 0) continue;

                        // Only attachments that are already cached get updated. A tool offset with
                        // no cached attachment does not create one.
                        var cached = inner.Lookup(attIndex);
                        if (!cached.HasValue) continue;

                        var att = cached.Value;
                        var newOffset = change.Current.Offset;
                        // Compares before replacing, so no cache notification is raised when the
                        // tool offset already matches.
                        if ((att.Offset.Value == null)
                            || (!att.Offset.Value.ValueEquals(newOffset, true)))
                        {
                            // Builds a new entry that keeps every field except the offset, which
                            // comes from the tool offset.
                            inner.AddOrUpdate(new AttachmentParams(
                                att.Index.Value,
                                att.NameOverride.Value,
                                newOffset,
                                att.OnDwell.Value,
                                att.OffDwell.Value,
                                att.RapidHeight.Value,
                                att.OperationalHeight.Value,
                                att.FeedRate.Value,
                                att.PlungeFeedRate.Value,
                                att.TimeoutSeconds.Value
                            ));
                        }
                    }
                });
            }).DisposeWith(cleanup_);
        }

        public MachineAttachmentConfig GetConfig(int attachmentIndex)
        {
            return configByIndex_.TryGetValue(attachmentIndex, out var c) ? c : null;
        }

        /// <summary>
        /// Maps an index to its tool number: index 3 gives tool 44. No range check is done here;
        /// SyncAttParams checks the resulting number against 41 to 55.
        /// </summary>
        public int GetToolIndex(int attachmentIndex) => ATT_TOOL_NUM_MIN + attachmentIndex;

        /// <summary>
        /// Without a config, the attachment is treated as using Z, so Z is included in its offset
        /// commands.
        /// </summary>
        public bool GetUsesZ(int attachmentIndex)
            => GetConfig(attachmentIndex)?.UsesZAxis.Value ?? true;

        public bool GetIsSpindle(int attachmentIndex)
            => GetConfig(attachmentIndex)?.IsSpindle.Value ?? false;

        /// <summary>
        /// The name override wins first, then the config's display name, and otherwise an empty
        /// string.
        /// </summary>
        public string GetDisplayName(AttachmentParams a)
        {
            if (a == null) return string.Empty;
            if (!string.IsNullOrEmpty(a.NameOverride.Value)) return a.NameOverride.Value;
            return GetConfig(a.Index.Value)?.DisplayName.Value ?? string.Empty;
        }

        /// <summary>
        /// Converts the offset position, rapid height, operational height, feed rate and plunge
        /// feed rate to machine linear units. Dwells and the timeout are copied unchanged. For
        /// example, with a conversion factor of 25.4, a rapid height of 2 becomes 50.8. The offset
        /// must not be null.
        /// </summary>
        private AttachmentParams Normalize(AttachmentParams a)
        {
            // When the units already match, the same instance is returned.
            if (a.Offset.Value.LinearUnits == machineLinearUnits_) return a;
            var factor = a.Offset.Value.LinearUnits.GetConversionTo(machineLinearUnits_);
            return new AttachmentParams(
                a.Index.Value,
                a.NameOverride.Value,
                new UnitizedPosition(machineLinearUnits_, a.Offset.Value.AngularUnits,
                    a.Offset.Value.Position.GetScaledLinear(factor)),
                a.OnDwell.Value,
                a.OffDwell.Value,
                factor * a.RapidHeight.Value,
                factor * a.OperationalHeight.Value,
                factor * a.FeedRate.Value,
                factor * a.PlungeFeedRate.Value,
                a.TimeoutSeconds.Value
            );
        }

        public void Execute(MachineAttachmentSettingCommand command)
        {
            if (command == null || command.Config == null) return;
            SynchronizeAttachment(command.Config, command.MeasureOffsetInWork);
        }

        /// <summary>
        /// Measure mode passes the active work offset as a reference and then stores what the tool
        /// controller reports. Set mode stores the given offset and sends it as the new offset with
        /// no reference.
        /// </summary>
        private void SynchronizeAttachment(AttachmentParams a, bool measureOffsetInWork)
        {
            var normalized = Normalize(a);
            int toolNum = GetToolIndex(normalized.Index.Value);

            // X and Y are always included. Z is added only when the attachment uses Z.
            var axes = AxisPresenceFlags.X | AxisPresenceFlags.Y;
            if (GetUsesZ(normalized.Index.Value)) axes |= AxisPresenceFlags.Z;

            if (measureOffsetInWork)
            {
                var referencePosition = workOffsetProvider_.GetActiveOffset().Offset;

                // For a spindle attachment, tools 1 through 39 also get X and Y commands, and
                // every one of them has synchronization suppressed. The attachment's own command,
                // sent next, is the one that may synchronize.
                if (GetIsSpindle(normalized.Index.Value))
                {
                    ExecuteToolOffsetCommands(1, 39,
                        AxisPresenceFlags.X | AxisPresenceFlags.Y,
                        referencePosition, null, true);
                }

                ExecuteToolOffsetCommands(toolNum, toolNum, axes,
                    referencePosition, null, false);

                // Reads back the offset the tool controller now holds for this tool, and that
                // value replaces the normalized offset.
                var tlo = toolHandler_.GetIndexedOffset(toolNum);

                normalized = new AttachmentParams(
                    normalized.Index.Value,
                    normalized.NameOverride.Value,
                    tlo.Offset,
                    normalized.OnDwell.Value,
                    normalized.OffDwell.Value,
                    normalized.RapidHeight.Value,
                    normalized.OperationalHeight.Value,
                    normalized.FeedRate.Value,
                    normalized.PlungeFeedRate.Value,
                    normalized.TimeoutSeconds.Value
                );
            }

            // The cache is updated before the set-mode commands go out. If those commands change
            // tool offsets, the subscription compares them against this entry.
            attachmentCache_.AddOrUpdate(normalized);

            if (!measureOffsetInWork)
            {
                if (GetIsSpindle(normalized.Index.Value))
                {
                    ExecuteToolOffsetCommands(1, 39,
                        AxisPresenceFlags.X | AxisPresenceFlags.Y,
                        null, normalized.Offset.Value, true);
                }

                ExecuteToolOffsetCommands(toolNum, toolNum, axes,
                    null, normalized.Offset.Value, false);
            }
        }

        // NOTE: setup like this to prevent extra commands
        private void ExecuteToolOffsetCommands(
            int startIndex,
            int endIndex,
            AxisPresenceFlags axes,
            UnitizedPosition referencePosition,
            UnitizedPosition newOffset,
            bool dontSynchronize)
        {
            // Only the command for endIndex can request synchronization, and only when
            // dontSynchronize is false. For example, tools 1 to 39 with dontSynchronize set
            // produce 39 commands and none of them synchronizes.
            for (int i = startIndex; i <= endIndex; ++i)
            {
                // it is the sender's responsibility to check that toolnum not locked
                toolHandler_.Execute(new MachineToolOffsetCommand(i, axes,
                    (i == endIndex) && !dontSynchronize, referencePosition, newOffset));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Later calls do nothing. The offset subscription, which writes into the cache, is
        /// disposed before the cache itself.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                    attachmentCache_.Dispose();
                }
                disposed_ = true;
            }
        }

    }
}
