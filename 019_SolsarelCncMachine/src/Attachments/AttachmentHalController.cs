/*
 * Connects the attachment cache to the interpreter and to the HAL outputs. Whenever the cache
 * changes, and once at construction, it sends the parameters of every attachment as named NC
 * parameters. When a change to tools 41 to 55 is requested, it writes that attachment's values to
 * the pins and confirms the tool change itself. It rewrites the pins when the interpreter's linear
 * units change while such a tool is active. All three subscriptions observe on the immediate
 * scheduler and are disposed together.
 */
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Indication;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using DynamicData;

namespace Solsarel.Cnc.Machine.Attachments
{
    public class AttachmentHalController : ReactiveObject, IDisposable
    {
        /// <summary>
        /// This is the last attachment tool. Only this attachment's timeout is sent to the laser
        /// timeout handler.
        /// </summary>
        private const int LASER_TOOL_INDEX = 55;

        private readonly IDisposable cleanup_;
        private bool disposed_;

        // Externally-provided
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly AttachmentHalComponent halComponent_;
        private readonly AttachmentController attController_;
        private readonly IPositionProvider position_;
        private readonly IToolChangeController toolChanger_;
        private readonly ICommandHandler<NcParameterCommand> paramHandler_;
        private readonly ICommandHandler<SetLaserTimeoutCommand> laserTimeoutHandler_;

        public AttachmentHalController(
            ISchedulerProvider schedulerProvider,
            AttachmentHalComponent halComponent,
            AttachmentController attController,
            IPositionProvider position,
            IToolChangeController toolChanger,
            ICommandHandler<NcParameterCommand> paramHandler,
            ICommandHandler<SetLaserTimeoutCommand> laserTimeoutHandler
        )
        {
            this.schedulerProvider_ = schedulerProvider
                ?? throw new ArgumentNullException(nameof(schedulerProvider));
            this.halComponent_ = halComponent
                ?? throw new ArgumentNullException(nameof(halComponent));
            this.attController_ = attController
                ?? throw new ArgumentNullException(nameof(attController));
            this.position_ = position
                ?? throw new ArgumentNullException(nameof(position));
            this.toolChanger_ = toolChanger
                ?? throw new ArgumentNullException(nameof(toolChanger));
            this.paramHandler_ = paramHandler
                ?? throw new ArgumentNullException(nameof(paramHandler));
            this.laserTimeoutHandler_ = laserTimeoutHandler
                ?? throw new ArgumentNullException(nameof(laserTimeoutHandler));

            // Unit checks. The idea here is that GUI-configured parameters are all in machine
            // units, and it wouldn't really make sense if interpreter units agree with them when
            // the attachment is disabled, but not when it's enabled.
            IDisposable unitCheck = position_.InterpLinearUnitObs
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe(_ =>
                {
                    // The pins are rewritten only while an attachment tool is active, because
                    // UpdatePins scales values into the current interpreter units.
                    int currentTool = toolChanger_.ActiveToolNumber;
                    if ((currentTool >= AttachmentController.MinimumToolIndex)
                        && (currentTool <= AttachmentController.MaximumToolIndex))
                    {
                        UpdatePins();
                    }
                });

            // supply new offsets, etc. to the interpreter when a new attachment is
            // selected (or upon starting the attachment)
            IDisposable toolChangeNotify = toolChanger_.ToolChangeRequested
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe(changeRequested =>
                {
                    // Reads the requested tool number when the notification arrives, not when it
                    // is confirmed.
                    int newTool = toolChanger_.NewToolNumber;

                    // this happens before the tool change, because we want to set these based on
                    // the parameters for the new tool
                    if ((newTool >= AttachmentController.MinimumToolIndex)
                        && (newTool <= AttachmentController.MaximumToolIndex)
                        && changeRequested)
                    {
                        // Confirming with Changed right after writing the pins completes the
                        // change without a manual prompt. Tools outside 41 to 55, or a false
                        // signal, are not answered here.
                        UpdatePins();

                        // attachment doesn't require operator intervention
                        toolChanger_.Execute(new MachineManualToolChangeCommand(
                            MachineToolChangeCommandResponse.Changed));
                    }
                });

            // supply A number of offset parameters to the interpreter
            IDisposable sync = attController_.Attachments.Connect()
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe(_ => SyncAttParams());

            // Sends the current parameters right away, in addition to the updates driven by the
            // cache subscription.
            SyncAttParams();

            cleanup_ = new CompositeDisposable { unitCheck, toolChangeNotify, sync };
        }

        /// <summary>
        /// Builds one list for all attachments whose tool number lies in 41 to 55 and sends it as a
        /// single NcParameterCommand, even when the list is empty. For example, index 20 maps to
        /// tool 61 and is skipped.
        /// </summary>
        private void SyncAttParams()
        {
            var paramChanges = new List<NcParameter>();

            foreach (var att in attController_.Attachments.Items)
            {
                int toolNumber = attController_.GetToolIndex(att.Index.Value);
                if ((toolNumber < AttachmentController.MinimumToolIndex)
                    || (toolNumber > AttachmentController.MaximumToolIndex))
                {
                    continue;
                }

                AppendParams(att, toolNumber, paramChanges);

                // some special handling for the timeout
                if (toolNumber == LASER_TOOL_INDEX)
                {
                    // The timeout is sent as stored, including the -1 that AttachmentParams uses
                    // by default.
                    laserTimeoutHandler_.Execute(new SetLaserTimeoutCommand(att.TimeoutSeconds.Value));
                }
            }

            paramHandler_.Execute(new NcParameterCommand(paramChanges));
        }

        /// <summary>
        /// Adds six parameters per attachment, each named after the matching pin's HAL name with
        /// the tool number appended. For example, attachment index 3 yields names ending in -44.
        /// Every parameter gets -1 as its first argument.
        /// </summary>
        private void AppendParams(AttachmentParams att, int toolIndex,
            List<NcParameter> paramChanges)
        {
            paramChanges.Add(new NcParameter(-1, att.FeedRate.Value,
                $"{halComponent_.FeedRate.GetHalName()}-{toolIndex}"));

            paramChanges.Add(new NcParameter(-1, att.PlungeFeedRate.Value,
                $"{halComponent_.PlungeFeedRate.GetHalName()}-{toolIndex}"));

            paramChanges.Add(new NcParameter(-1, att.RapidHeight.Value,
                $"{halComponent_.RapidHeight.GetHalName()}-{toolIndex}"));

            paramChanges.Add(new NcParameter(-1, att.OperationalHeight.Value,
                $"{halComponent_.OpHeight.GetHalName()}-{toolIndex}"));

            paramChanges.Add(new NcParameter(-1, att.OnDwell.Value,
                $"{halComponent_.OnDwell.GetHalName()}-{toolIndex}"));

            paramChanges.Add(new NcParameter(-1, att.OffDwell.Value,
                $"{halComponent_.OffDwell.GetHalName()}-{toolIndex}"));
        }

        /// <summary>
        /// Uses NewToolNumber minus 41 as the cache key. It scales feed rate, plunge feed rate,
        /// rapid height and operational height from the offset's linear units to the interpreter's,
        /// and writes the dwells unscaled. For example, with a scale of 1/25.4, a feed of 254
        /// becomes 10. If no attachment is cached for that tool, nothing is written.
        /// </summary>
        private void UpdatePins()
        {
            if (attController_.Attachments.Lookup(
                    toolChanger_.NewToolNumber - AttachmentController.MinimumToolIndex) is { HasValue: true } att1)
            {
                var att = att1.Value;

                var scale = att.Offset.Value.LinearUnits.GetConversionTo(position_.InterpLinearUnit);

                halComponent_.FeedRate.SetValue(att.FeedRate.Value * scale);
                halComponent_.PlungeFeedRate.SetValue(att.PlungeFeedRate.Value * scale);
                halComponent_.RapidHeight.SetValue(att.RapidHeight.Value * scale);
                halComponent_.OpHeight.SetValue(att.OperationalHeight.Value * scale);
                halComponent_.OnDwell.SetValue(att.OnDwell.Value);
                halComponent_.OffDwell.SetValue(att.OffDwell.Value);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Later calls do nothing. Disposing ends all three subscriptions at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }
                disposed_ = true;
            }
        }

    }
}
