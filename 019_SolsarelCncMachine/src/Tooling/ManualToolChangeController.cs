using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Tooling.Gui;
using Solsarel.Core.Dialog;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Tooling
{
    /// <summary>
    /// A tool change controller that detects tool-change requests, shows the user the details of
    /// the requested tool unless manual tool changes are accepted automatically, and then sends a
    /// command to the tool changer to let it know the tool was changed.
    /// </summary>
    public class ManualToolChangeController : ReactiveObject, IDisposable
    {
        /// <summary>
        /// A boolean value indicating whether this item has been disposed already or not.
        /// </summary>
        private bool disposed_;

        /// <summary>
        /// The cleanup object that will dispsoe of owned variables/objects.
        /// </summary>
        private readonly IDisposable cleanup_;

        /// <summary>
        /// The scheduler provider for centralized access to Rx schedulers utilities.
        /// </summary>
        private readonly ISchedulerProvider schedulerProvider_;

        /// <summary>
        /// The translator, for gui string translation.
        /// </summary>
        private readonly ITranslationProvider translator_;

        /// <summary>
        /// The dialog service, for showing dialog messages to the user.
        /// </summary>
        private readonly IDialogService dialogService_;

        /// <summary>
        /// The unit detail provider, for converting the diameter and offset to the user's
        /// preferred format.
        /// </summary>
        private readonly IUnitDetailProvider unitDetailProvider_;

        /// <summary>
        /// The tool changer to work with.
        /// </summary>
        private readonly IToolChangeController toolChanger_;

        /// <summary>
        /// The tool offset provider to get tool offset's diameter and positional offset.
        /// </summary>
        private readonly IIndexedOffsetProvider<ToolOffset> toolOffsets_;

        /// <summary>
        /// The highest valid tool number, others are ignored.
        /// </summary>
        private readonly int maxToolNumber_;

        /// <summary>
        /// The lowest valid tool number, others are ignored.
        /// </summary>
        private readonly int minToolNumber_;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualToolChangeController"/>
        /// class with the given observables and objects.
        /// </summary>
        /// <param name="schedulerProvider">The centralized Rx scheduler provider.</param>
        /// <param name="translator">The translator, for gui string translation.</param>
        /// <param name="unitDetailProvider">The unit detail provider, for formatting unitized values.</param>
        /// <param name="dialogService">The dialog service, for displaying dialog messages.</param>
        /// <param name="toolChanger">The tool changer.</param>
        /// <param name="toolOffsets">The tool offset provider, for tool values needed.</param>
        /// <param name="minToolNumber">The lowest number.</param>
        /// <param name="maxToolNumber">The highest valid number.</param>
        public ManualToolChangeController(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            IUnitDetailProvider unitDetailProvider,
            IDialogService dialogService,
            IToolChangeController toolChanger,
            IIndexedOffsetProvider<ToolOffset> toolOffsets,
            int minToolNumber, int maxToolNumber)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            translator_ = translator ?? throw new ArgumentNullException(nameof(translator));
            unitDetailProvider_ = unitDetailProvider ?? throw new ArgumentNullException(nameof(unitDetailProvider));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            toolChanger_ = toolChanger ?? throw new ArgumentNullException(nameof(toolChanger));
            toolOffsets_ = toolOffsets ?? throw new ArgumentNullException(nameof(toolOffsets));
            // The bounds are stored as given and never checked against each other. If min is
            // greater than max, no request passes the range test below.
            minToolNumber_ = minToolNumber;
            maxToolNumber_ = maxToolNumber;
            // Requests are observed on the dispatcher so the view model and dialog are created on
            // the UI thread. The pushed value is only the "requested" flag; the tool number is
            // read separately.
            var changeRequestSub = toolChanger_.ToolChangeRequested.ObserveOn(schedulerProvider_.Dispatcher)
                .Subscribe(changeRequested =>
                {
                    // The number is read from the changer when the notification is handled, not
                    // carried with the event. It is whatever NewToolNumber holds at that moment.
                    int newnum = toolChanger_.NewToolNumber;
                    // Only when valid tool num and only when change requested
                    if ((newnum >= minToolNumber_ && newnum <= maxToolNumber_) && changeRequested)
                    {
                        // Show the details of the new tool, unless changes are accepted automatically
                        if (!toolChanger_.AutomaticallyAcceptManualToolChange)
                        {
                            // Get the axis offset and diameter in a good format...
                            var defaultUnits = unitDetailProvider_.GetUserUnit(UnitDetailType.Linear);
                            var valFormat = unitDetailProvider_.GetValueFormat(defaultUnits);
                            // The first offset whose Index equals the tool number is used. If
                            // there is none, no dialog is shown, but the change is still confirmed
                            // below.
                            ToolOffset offset = toolOffsets_.Offsets.Items.FirstOrDefault(x => x.Index == newnum);
                            if (offset != null)
                            {
                                // Convert to a good format...
                                string offsetDiameter = string.Empty;
                                // A missing diameter leaves the dialog's diameter text empty
                                // instead of failing.
                                if (offset.Diameter != null)
                                {
                                    // The factor multiplies the stored value. For example, a
                                    // factor of 25.4 turns a 0.5 diameter into 12.7, which is
                                    // shown with the user's unit abbreviation appended.
                                    double conversion = offset.Diameter.Units.GetConversionTo(defaultUnits);
                                    double changedDiameter = conversion * offset.Diameter.Value;
                                    offsetDiameter = changedDiameter.ToString(valFormat.BaseFormatString,
                                        translator_.FormatProvider) + " " + defaultUnits.Abbreviation;
                                }
                                string offsetLength = string.Empty;
                                // The length is the Z component of the tool's offset
                                if (offset.Offset?.Position != null)
                                {
                                    // Length uses the offset's own linear units, which may differ
                                    // from the diameter's units. Each value is converted with its
                                    // own factor.
                                    double conversion = offset.Offset.LinearUnits.GetConversionTo(defaultUnits);
                                    double changedLen = conversion * offset.Offset.Position.Z;
                                    offsetLength = changedLen.ToString(valFormat.BaseFormatString,
                                        translator_.FormatProvider) + " " + defaultUnits.Abbreviation;
                                }

                                // A new view model is built per request, so values from a previous
                                // tool never carry over.
                                var vm = new ManualToolChangeVm(schedulerProvider_, translator_)
                                {
                                    ToolChangeNumber = newnum,
                                    ToolDiameter = offsetDiameter,
                                    ToolDescription = offset.Description,
                                    ToolLength = offsetLength
                                };
                                // Show the notification...
                                var desc = new DialogDescriptorOkVmBox(
                                    "Manual tool change in progress...", vm);
                                dialogService_.ShowMessageDialog(desc);
                            }
                        }
                        // Changed is sent for every in-range request. This happens whether the
                        // dialog was shown, skipped by automatic acceptance, or skipped because no
                        // offset matched.
                        toolChanger_.Execute(new MachineManualToolChangeCommand(MachineToolChangeCommandResponse.Changed));

                    }
                });
            // The subscription is the only resource owned. Disposing the composite ends handling
            // of further requests.
            var disp = new System.Reactive.Disposables.CompositeDisposable();
            disp.Add(changeRequestSub);
            cleanup_ = disp;
        }

        /// <summary>
        /// Disposes of this RX-type observer, including subscriptions made.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here, but suppressing finalization keeps the pattern
            // correct for derived classes that add one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of this RX-type observer, including subscriptions made.
        /// </summary>
        /// <param name="disposing">A value indicating whether to dispose of managed items or not.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless. cleanup_ is disposed at most once.
            if (!disposed_)
            {
                if (disposing)
                {
                    // Managed cleanup only happens on the explicit Dispose path, never during
                    // finalization.
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
