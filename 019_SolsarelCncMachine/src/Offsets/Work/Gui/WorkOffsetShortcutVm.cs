/*
 * Presents a quick work-offset panel: a picker for the work offset and for the measuring
 * attachment, one zero button per real axis plus an "All" button, and commands to go to zero and
 * to probe zero. Selecting an offset that differs from the controller's active one sends its name
 * as an MDI command, and the active offset reported by the controller updates the selection. The
 * zero buttons call SetWorkZero, which builds an axis mask and an attachment id and sends a
 * work-offset command to the controller. Every command is enabled only while the MDI handler is
 * enabled. The offset and attachment name lists are filled once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Gui.Infrastructure.Toolbar;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Offsets.Work.Gui
{
    public class WorkOffsetShortcutVm : VmBase, IDisposable
    {
        private bool disposed_;
        private readonly CompositeDisposable cleanup_;

        private readonly IEnumerable<MachineAxisConfig> machineAxesConfigs_;
        private readonly IWorkOffsetController workOffsetController_;
        private readonly ICommandHandler<MachineMdiCommand> mdiCommand_;
        private readonly AttachmentController attachmentController_;
        private readonly IObservableCache<AttachmentParams, int> attachments_;
        /// <summary>
        /// Either "W" or "Z", fixed in the constructor; the probe title and the probe command both
        /// use it.
        /// </summary>
        private readonly string probeAxisWord_;

        private readonly ObservableCollection<string> availableOffsetNames_ = new ObservableCollection<string>();
        private readonly ReadOnlyObservableCollection<string> availableOffsetNamesRo_;
        public ReadOnlyObservableCollection<string> AvailableOffsetNames => availableOffsetNamesRo_;
        /// <summary>
        /// Holds the last non-empty selection, so clearing the selection to null or empty leaves it
        /// unchanged; SetWorkZero also writes it.
        /// </summary>
        private string savedOffsetName_;
        private string selectedOffsetName_;
        public string SelectedOffsetName
        {
            get => selectedOffsetName_;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedOffsetName_, value);
                if (!string.IsNullOrEmpty(value))
                {
                    savedOffsetName_ = value;
                }
            }
        }

        /// <summary>
        /// Holds one "All" item with index -1 plus one item per real axis; every item carries the
        /// shared ZeroCoordinateCommand and passes its own index as the parameter.
        /// </summary>
        private readonly SourceList<IndexedCommonCommandToolbarItemVm> axisZeroButtonsObs_ = new SourceList<IndexedCommonCommandToolbarItemVm>();
        private readonly ReadOnlyObservableCollection<IndexedCommonCommandToolbarItemVm> axisZeroButtons_;
        public ReadOnlyObservableCollection<IndexedCommonCommandToolbarItemVm> AxisZeroButtons => axisZeroButtons_;

        private string savedAttachmentName_;
        private string selectedAttachmentName_;
        public string SelectedAttachmentName
        {
            get => selectedAttachmentName_;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedAttachmentName_, value);
                if (!string.IsNullOrEmpty(value))
                {
                    savedAttachmentName_ = value;
                }
            }
        }

        private readonly ObservableCollection<string> availableAttachmentNames_ = new ObservableCollection<string>();
        private readonly ReadOnlyObservableCollection<string> availableAttachmentNamesRo_;
        public ReadOnlyObservableCollection<string> AvailableAttachmentNames => availableAttachmentNamesRo_;

        /// <summary>
        /// Private because it is reached only through the AxisZeroButtons items, which supply the
        /// axis index.
        /// </summary>
        private ReactiveCommand<int, Unit> ZeroCoordinateCommand { get; }
        public ReactiveCommand<Unit, Unit> GoZeroCommand { get; }
        public ReactiveCommand<Unit, Unit> ProbeZeroCommand { get; }

        private string measureTitle_;
        public string MeasureTitle
        {
            get => measureTitle_;
            set => this.RaiseAndSetIfChanged(ref measureTitle_, value);
        }

        /// <summary>
        /// Forwards the MDI handler's state; views learn of changes through the PropertyChanged
        /// raised in WhenActivated.
        /// </summary>
        public bool Enabled => mdiCommand_.Enabled;

        public string ProbeZeroTitle => Translator.Translate(probeAxisWord_ == "W" ? "Probe W Zero" : "Probe Z Zero");
        public string GoZeroTitle => Translator.Translate("Go Zero");

        public WorkOffsetShortcutVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            IEnumerable<MachineAxisConfig> axesConfigs,
            IWorkOffsetController workOffsetController,
            ICommandHandler<MachineMdiCommand> mdiCommand,
            AttachmentController attachmentController)
            : base(schedulerProvider, translator)
        {
            machineAxesConfigs_ = axesConfigs ?? throw new ArgumentNullException(nameof(axesConfigs));
            workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            mdiCommand_ = mdiCommand ?? throw new ArgumentNullException(nameof(mdiCommand));
            attachmentController_ = attachmentController ?? throw new ArgumentNullException(nameof(attachmentController));
            attachments_ = attachmentController_.Attachments;
            // W is used as soon as any real (not faked) axis has the coordinate "w", whatever its
            // letter case or whitespace; otherwise Z.
            probeAxisWord_ = machineAxesConfigs_.Any(axis => !axis.AxisIsFaked && axis.Coordinate.Value.CompareLowerNoWhitespace("w")) ? "W" : "Z";

            cleanup_ = new CompositeDisposable();

            Title = Translator.Translate("Quick Work Offset");

            // All three commands take their CanExecute from the MDI handler's enabled stream,
            // observed on the dispatcher so the change reaches bound buttons on the UI thread.
            ZeroCoordinateCommand = ReactiveCommand.Create<int, Unit>(
                index => SetWorkZero(index),
                mdiCommand_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

            GoZeroCommand = ReactiveCommand.Create(() =>
                {
                    if (string.IsNullOrEmpty(SelectedOffsetName))
                    {
                        return;
                    }

                    var builder = new StringBuilder();
                    // Leading 'G' characters are trimmed from the offset name, so with "G54"
                    // selected and axes X, Y and Z this gives "G11 P54 X0.0 Y0.0" after the final
                    // Trim.
                    builder.Append(string.Format(CultureInfo.InvariantCulture, "G11 P{0} ", SelectedOffsetName.TrimStart(new[] { 'G' })));
                    foreach (var axis in machineAxesConfigs_)
                    {
                        // The Z axis and faked axes are left out of the move; every other axis
                        // gets a 0.0 target.
                        if (!axis.Coordinate.Value.CompareLowerNoWhitespace("z") && !axis.AxisIsFaked)
                        {
                            builder.Append(axis.Coordinate.Value.ToUpperInvariant() + "0.0 ");
                        }
                    }
                    var mdiString = builder.ToString().Trim();

                    // Sent synchronously with a 120000 ms timeout and kept out of the MDI history,
                    // like every MDI command this class sends.
                    mdiCommand_.Execute(new MachineMdiCommand(mdiString, timeoutms: 120000, forceSync: true, hideFromHistory: true));
                },
                mdiCommand_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

            ProbeZeroCommand = ReactiveCommand.Create(() =>
                {
                    if (string.IsNullOrEmpty(SelectedOffsetName))
                    {
                        return;
                    }

                    var axisWord = probeAxisWord_;
                    // The depth expression is sent as text; only the axis word changes between
                    // machines.
                    var probeDepth = FormattableString.Invariant($"G15 {axisWord}[#<_metric>*3.81 + #<_imperial>*0.15]");

                    // M106 P0 is sent first and the probe-depth command second, each with the same
                    // synchronous options.
                    mdiCommand_.Execute(new MachineMdiCommand("M106 P0", timeoutms: 120000, forceSync: true, hideFromHistory: true));
                    mdiCommand_.Execute(new MachineMdiCommand(probeDepth, timeoutms: 120000, forceSync: true, hideFromHistory: true));
                },
                mdiCommand_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

            axisZeroButtonsObs_.Edit(innerlist =>
            {
                // The "All" item's index of -1 sorts it before every axis button, and SetWorkZero
                // reads any negative index as "all active axes".
                innerlist.Add(new IndexedCommonCommandToolbarItemVm(-1, ZeroCoordinateCommand) { Title = "All" });
                foreach (var axis in machineAxesConfigs_)
                {
                    if (!axis.AxisIsFaked)
                    {
                        // Each title is the upper-cased coordinate letter followed by "0", for
                        // example "X0".
                        innerlist.Add(new IndexedCommonCommandToolbarItemVm(axis.Index.Value, ZeroCoordinateCommand) { Title = axis.Coordinate.Value.ToUpperInvariant().Trim() + "0" });
                    }
                }
            });

            // The bound collection is sorted by index, so button order follows axis index rather
            // than the order of the axis configs.
            axisZeroButtonsObs_
                .Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Sort(SortExpressionComparer<IndexedCommonCommandToolbarItemVm>.Ascending(ti => ti.Index))
                .Bind(out axisZeroButtons_)
                .Subscribe()
                .DisposeWith(cleanup_);

            availableOffsetNamesRo_ = new ReadOnlyObservableCollection<string>(availableOffsetNames_);
            // Offset names are a snapshot taken at construction, ordered by offset index; later
            // changes to the controller's offsets do not reach this list.
            foreach (var newOffset in workOffsetController_.Offsets.Items.OrderBy(x => x.Index))
            {
                availableOffsetNames_.Add(newOffset.Name);
            }

            availableAttachmentNamesRo_ = new ReadOnlyObservableCollection<string>(availableAttachmentNames_);
            foreach (var newAttachment in attachments_.Items.OrderBy(x => x.Index.Value))
            {
                availableAttachmentNames_.Add(attachmentController_.GetDisplayName(newAttachment));
            }

            // "Machine" is added after the attachments and has no entry in the attachment cache,
            // so choosing it leaves attachmentId at -1 in SetWorkZero unless an attachment's
            // display name is also "Machine".
            availableAttachmentNames_.Add("Machine");

            // These subscriptions exist only while the view is active and are disposed on
            // deactivation.
            this.WhenActivated(disposables =>
            {
                workOffsetController_
                    .ActiveOffsetObs
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(off =>
                    {
                        // A null active offset sets the selection to null, which leaves
                        // savedOffsetName_ as it was.
                        SelectedOffsetName = off?.Name;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.SelectedOffsetName)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(x =>
                    {
                        // Nothing is sent while there is no selection or the controller reports no
                        // active offset.
                        if (string.IsNullOrEmpty(x) || workOffsetController_?.GetActiveOffset() == null)
                        {
                            return;
                        }

                        // Only a selection that differs from the active offset is sent, so the
                        // echo from ActiveOffsetObs does not send the same offset again; the
                        // offset name itself is the MDI text.
                        if (x != workOffsetController_.GetActiveOffset().Name)
                        {
                            if (mdiCommand_.Enabled)
                            {
                                mdiCommand_.Execute(new MachineMdiCommand(x ?? "", timeoutms: 120000, forceSync: true, hideFromHistory: true));
                            }
                        }
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.SelectedAttachmentName)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(x =>
                        {
                            if (!string.IsNullOrEmpty(x))
                            {
                                // With an attachment selected the title ends with its name, for
                                // example "… with Machine".
                                MeasureTitle = Translator.Translate("Measure Work Offset with") + " " + x;
                            }
                            else
                            {
                                MeasureTitle = Translator.Translate("Measure Work Offset with");
                            }
                        })
                    .DisposeWith(disposables);

                // Re-raises Enabled on each MDI state change because Enabled has no backing field.
                mdiCommand_.EnabledObs
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(Enabled)))
                    .DisposeWith(disposables);

                // The selection subscription is already live at this point, so if the first offset
                // name differs from the active offset and MDI is enabled, selecting it sends a
                // switch command.
                SelectedOffsetName = availableOffsetNames_.FirstOrDefault();
                // Picks the attachment whose name matches the default attachment name, ignoring
                // case and whitespace; with no match the selection is null.
                SelectedAttachmentName = availableAttachmentNames_.FirstOrDefault(
                    x => { return x.CompareLowerNoWhitespace(attachmentController_.DefaultAttachmentName); });
            });
        }

        /// <summary>
        /// Looks up the selected offset by name and sends one work-offset command for it. A
        /// negative axisIndex uses the controller's active axes; any other value sets only the bit
        /// for that axis. The attachment id comes from the selected attachment's tool index, or is
        /// -1 when nothing matches. No command is sent if no offset matches the name.
        /// </summary>
        private Unit SetWorkZero(int axisIndex)
        {
            if (string.IsNullOrEmpty(SelectedOffsetName))
            {
                return Unit.Default;
            }

            var selectedOffset = workOffsetController_.Offsets.Items
                .FirstOrDefault(x => { return x.Name == SelectedOffsetName; });

            if (selectedOffset != null)
            {
                savedOffsetName_ = SelectedOffsetName;
                savedAttachmentName_ = SelectedAttachmentName;

                // For example, axisIndex 2 gives mask 1 << 2 = 4, while the "All" button's -1 uses
                // ActiveAxes.
                var axisMask = axisIndex < 0 ? workOffsetController_.ActiveAxes : (AxisPresenceFlags)(1 << axisIndex);

                // Stays -1 for an empty selection, for "Machine", or for a name with no matching
                // attachment.
                var attachmentId = -1;
                if (!string.IsNullOrWhiteSpace(SelectedAttachmentName))
                {
                    var newAttachment = attachments_.Items.FirstOrDefault(x => { return attachmentController_.GetDisplayName(x) == SelectedAttachmentName; });
                    if (newAttachment != null)
                    {
                        attachmentId = attachmentController_.GetToolIndex(newAttachment.Index.Value);
                    }
                }

                // The last argument is null here, unlike the edit path in WorkOffsetsVm, which
                // passes explicit offset values.
                workOffsetController_.Execute(new MachineWorkOffsetCommand(selectedOffset.Index, axisMask, attachmentId, null));
            }

            return Unit.Default;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the axis-button source list and the sorted binding; repeated calls do nothing
        /// after the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    axisZeroButtonsObs_.Dispose();
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
