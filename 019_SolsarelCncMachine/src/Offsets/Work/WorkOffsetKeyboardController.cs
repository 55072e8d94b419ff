/*
 * Turns keyboard actions into work offset operations: choosing which offset to target and zeroing
 * single axes of it. The target is the explicitly selected offset if one has been chosen,
 * otherwise the controller's active offset. Setting an axis zero builds a one-axis command for the
 * work offset controller, with the default attachment's tool index as the reference tool. It is
 * allowed only when the target exists, the axis is active and MDI is enabled, and the
 * disabled-reason text checks the same conditions in the same order.
 */
using System;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Offsets.Work
{
    public class WorkOffsetKeyboardController
    {
        private readonly IWorkOffsetController workOffsetController_;
        private readonly ICommandHandler<MachineMdiCommand> mdiCommand_;
        private readonly AttachmentController attachmentController_;
        /// <summary>
        /// Null until SelectOffset is given a cached index; after that only another valid selection
        /// changes it.
        /// </summary>
        private int? selectedOffsetIndex_;

        public WorkOffsetKeyboardController(
            IWorkOffsetController workOffsetController,
            ICommandHandler<MachineMdiCommand> mdiCommand,
            AttachmentController attachmentController)
        {
            workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            mdiCommand_ = mdiCommand ?? throw new ArgumentNullException(nameof(mdiCommand));
            attachmentController_ = attachmentController ?? throw new ArgumentNullException(nameof(attachmentController));
        }

        public bool CanSelectOffset(int offsetIndex) => workOffsetController_.GetIndexedOffset(offsetIndex) != null;

        /// <summary>
        /// Computed once at call time and emitted once; it does not follow later cache changes.
        /// </summary>
        public System.IObservable<bool> GetSelectOffsetEnabledObs(int offsetIndex) => Observable.Return(CanSelectOffset(offsetIndex));

        public void SelectOffset(int offsetIndex)
        {
            // An index with no cached offset is ignored and the previous selection stays.
            if (CanSelectOffset(offsetIndex))
            {
                selectedOffsetIndex_ = offsetIndex;
            }
        }

        public string GetSelectOffsetFeedbackText(int offsetIndex) => "Select work offset " + GetOffsetName(offsetIndex);

        /// <summary>
        /// Returns a generic message when the offset does exist.
        /// </summary>
        public string GetSelectOffsetDisabledReason(int offsetIndex) => !CanSelectOffset(offsetIndex) ? "work offset " + offsetIndex + " is not configured" : "work offset is not available";

        public bool CanSetAxisZero(int axisIndex)
        {
            if (GetTargetOffset() == null)
            {
                return false;
            }

            if (!AxisIsAvailable(axisIndex, workOffsetController_.ActiveAxes))
            {
                return false;
            }

            return mdiCommand_.Enabled;
        }

        /// <summary>
        /// CombineLatest emits only after both sources have produced a value, so StartWith supplies
        /// the current state immediately. The target check is re-evaluated only when the MDI or
        /// active-axes state changes, and repeated values are suppressed.
        /// </summary>
        public System.IObservable<bool> GetSetAxisEnabledObs(int axisIndex) => Observable
            .CombineLatest(
                mdiCommand_.EnabledObs,
                workOffsetController_.ActiveAxesObs,
                (mdiEnabled, activeAxes) => mdiEnabled &&
                                              AxisIsAvailable(axisIndex, activeAxes) &&
                                              GetTargetOffset() != null)
            .StartWith(CanSetAxisZero(axisIndex))
            .DistinctUntilChanged();

        public void SetAxisZero(int axisIndex)
        {
            if (!CanSetAxisZero(axisIndex))
            {
                return;
            }

            WorkOffset target = GetTargetOffset();
            // One bit per axis index, e.g. axis 2 gives mask 4, the same bit layout the controller
            // tests with 1 << i.
            AxisPresenceFlags axesToSet = (AxisPresenceFlags)(1 << axisIndex);
            workOffsetController_.Execute(
                new MachineWorkOffsetCommand(
                    target.Index,
                    axesToSet,
                    GetReferenceTool()));
        }

        public string GetSetAxisFeedbackText(int axisIndex) => "Set " + GetTargetOffsetName() + " " + GetAxisName(axisIndex) + " zero";

        public string GetSetAxisDisabledReason(int axisIndex)
        {
            if (GetTargetOffset() == null)
            {
                return "no work offset selected";
            }

            if (!AxisIsAvailable(axisIndex, workOffsetController_.ActiveAxes))
            {
                return GetAxisName(axisIndex) + " axis is not available";
            }

            if (!mdiCommand_.Enabled)
            {
                return "MDI not ready";
            }

            return "work offset assignment is not available";
        }

        private WorkOffset GetTargetOffset()
        {
            if (selectedOffsetIndex_.HasValue)
            {
                return workOffsetController_.GetIndexedOffset(selectedOffsetIndex_.Value);
            }

            return workOffsetController_.GetActiveOffset();
        }

        private string GetTargetOffsetName() => GetTargetOffset()?.Name ?? "work offset";

        private string GetOffsetName(int offsetIndex) => workOffsetController_
            .GetIndexedOffset(offsetIndex)?.Name ?? "P" + offsetIndex;

        /// <summary>
        /// Returns -1, which the controller treats as a zero tool offset, when no default
        /// attachment name is set or when no attachment's display name matches it under
        /// CompareLowerNoWhitespace.
        /// </summary>
        private int GetReferenceTool()
        {
            string defaultAttachmentName = attachmentController_.DefaultAttachmentName;
            if (string.IsNullOrWhiteSpace(defaultAttachmentName))
            {
                return -1;
            }

            var attachments = attachmentController_.Attachments.Items;
            var attachmentLookup = System.Linq.Enumerable.FirstOrDefault(
                attachments,
                x => attachmentController_
                    .GetDisplayName(x)
                    .CompareLowerNoWhitespace(defaultAttachmentName));
            if (attachmentLookup == null)
            {
                return -1;
            }

            return attachmentController_.GetToolIndex(attachmentLookup.Index.Value);
        }

        private static bool AxisIsAvailable(int axisIndex, AxisPresenceFlags activeAxes)
        {
            // Rejects out-of-range indices before shifting, so an index outside AxisNames never
            // builds a mask.
            if (axisIndex < 0 || axisIndex >= MachineStrings.AxisNames.Length)
            {
                return false;
            }

            AxisPresenceFlags mask = (AxisPresenceFlags)(1 << axisIndex);
            return (activeAxes & mask) != 0;
        }

        /// <summary>
        /// Falls back to "Axis n" for indices outside AxisNames.
        /// </summary>
        private static string GetAxisName(int axisIndex) => axisIndex >= 0 && axisIndex < MachineStrings.AxisNames.Length ? MachineStrings.AxisNames[axisIndex] : "Axis " + axisIndex;
    }
}
