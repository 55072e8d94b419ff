/*
 * Builds a quick probe panel. It lists the torch and work-probe targets reported by the probe
 * controller, the work offsets sorted by index, and axis choices that depend on the chosen target,
 * then sends a probe sequence through the MDI handler. Selections and the two numeric inputs feed
 * a combined enabled stream for ProbeCommand and a separate refresh of StatusText; a target change
 * also rebuilds the axis list and the distance title. GetStatusText is the shared readiness check,
 * where an empty string means ready. ExecuteProbe reruns that check before sending three MDI
 * lines. Lengths are entered in the user's linear unit and written as expressions carrying both
 * metric and inch values.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Linq;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Work;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Probing.Gui
{
    /// <summary>
    /// One entry in AxisChoices: AxisWord is the letter written into the probe line, and
    /// DisplayName is the text shown for it.
    /// </summary>
    public sealed class QuickProbeAxisChoice
    {
        public QuickProbeAxisChoice(string displayName, string axisWord)
        {
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            AxisWord = axisWord ?? throw new ArgumentNullException(nameof(axisWord));
        }

        public string DisplayName { get; }
        public string AxisWord { get; }
    }

    /// <summary>
    /// A probe the panel can drive. GcodeFamily starts the probe line and AttachmentNumber becomes
    /// the P word of the M106 line. IsWorkProbe switches between work-probe and torch rules, and
    /// ProbeAxisWord is the default axis for a torch, null for the work probe.
    /// </summary>
    public sealed class QuickProbeTarget
    {
        public QuickProbeTarget(
            string displayName,
            string gcodeFamily,
            int attachmentNumber,
            bool isWorkProbe,
            string probeAxisWord = null)
        {
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            GcodeFamily = gcodeFamily ?? throw new ArgumentNullException(nameof(gcodeFamily));
            AttachmentNumber = attachmentNumber;
            IsWorkProbe = isWorkProbe;
            ProbeAxisWord = probeAxisWord;
        }

        public string DisplayName { get; }
        public string GcodeFamily { get; }
        public int AttachmentNumber { get; }
        public bool IsWorkProbe { get; }
        public string ProbeAxisWord { get; }
    }

    public sealed class QuickProbeVm :
        ReactiveObject, IDisposable
    {
        private readonly ICommandHandler<MachineMdiCommand> mdiCommand_;
        private readonly IUnitDetailProvider unitProvider_;
        private readonly WorkProbeActuatorVm workProbeActuator_;
        /// <summary>
        /// Decides whether W is offered and accepted for the torch, and whether probe lines may get
        /// L1.
        /// </summary>
        private readonly bool machineSupportsWAxis_;

        private bool disposed_;
        private QuickProbeTarget selectedTarget_;
        private WorkOffset selectedWorkOffset_;
        private QuickProbeAxisChoice selectedAxis_;
        private string statusText_;
        private string distanceTitle_;
        private bool clearanceVisible_;

        public QuickProbeVm(
            ISchedulerProvider schedulerProvider,
            ProbeOffsetController probeController,
            IWorkOffsetController workOffsetController,
            ICommandHandler<MachineMdiCommand> mdiCommand,
            IUnitDetailProvider unitProvider,
            ITranslationProvider translator,
            WorkProbeActuatorVm workProbeActuator,
            bool machineSupportsWAxis)
        {
            if (schedulerProvider == null)
            {
                throw new ArgumentNullException(nameof(schedulerProvider));
            }

            mdiCommand_ = mdiCommand ?? throw new ArgumentNullException(nameof(mdiCommand));
            unitProvider_ = unitProvider ?? throw new ArgumentNullException(nameof(unitProvider));
            // Optional: without an actuator the probe-down stream is a constant false, so the work
            // probe can never be enabled.
            workProbeActuator_ = workProbeActuator;
            machineSupportsWAxis_ = machineSupportsWAxis;

            // Search has no lower bound, so it can hold the negative default of -1.0, while
            // clearance is bounded below by zero; the translator null check here also covers
            // ClearanceVm.
            DistanceVm = new TitledDoubleTextBoxVm(
                "Search",
                schedulerProvider,
                translator ?? throw new ArgumentNullException(nameof(translator)),
                double.MinValue,
                double.MaxValue);
            ClearanceVm = new TitledDoubleTextBoxVm(
                "Clearance",
                schedulerProvider,
                translator,
                0.0,
                double.MaxValue);
            AssignLinearInputFormat();

            ProbeTargets = new ObservableCollection<QuickProbeTarget>(
                BuildTargets(probeController, machineSupportsWAxis));
            WorkOffsets = new ObservableCollection<WorkOffset>(
                workOffsetController?.Offsets?.Items?.OrderBy(x => x.Index) ?? Enumerable.Empty<WorkOffset>());

            // Prefers the work probe, then the first target (the torch), and stays null when no
            // targets were found.
            SelectedTarget = ProbeTargets.FirstOrDefault(x => x.IsWorkProbe) ??
                             ProbeTargets.FirstOrDefault();
            // The controller's active offset wins over the first sorted one; with no controller
            // both sources are empty and the selection stays null.
            SelectedWorkOffset = workOffsetController?.GetActiveOffset() ??
                                 WorkOffsets.FirstOrDefault();
            // These defaults are in user units; for a torch target UpdateTitles replaces the
            // negative search default with 0.15.
            DistanceVm.SetValue(-1.0);
            ClearanceVm.SetValue(0.1);
            // This runs synchronously so SelectedAxis is set before the enabled stream is built;
            // the dispatcher-observed target subscription below rebuilds the axes again.
            RebuildAxesForTarget();
            var workProbeDown = workProbeActuator_?.WhenAnyValue(x => x.IsDown).StartWith(workProbeActuator_.IsDown)
                ?? Observable.Return(false);

            // CombineLatest emits only once every source has a value; WhenAnyValue emits current
            // values on subscribe and the MDI and probe-down streams are seeded with StartWith, so
            // the command gets an enabled state at once.
            var probeEnabled = mdiCommand_.EnabledObs
                .StartWith(mdiCommand_.Enabled)
                .CombineLatest(
                    this.WhenAnyValue(x => x.SelectedTarget),
                    this.WhenAnyValue(x => x.SelectedWorkOffset),
                    this.WhenAnyValue(x => x.SelectedAxis),
                    DistanceVm.UserInput.WhenAnyValue(x => x.Value),
                    ClearanceVm.UserInput.WhenAnyValue(x => x.Value),
                    workProbeDown,
                    (mdiEnabled, target, workOffset, axis, distance, clearance, downInPhysicalMachine) =>
                        CanProbe(
                            mdiEnabled,
                            target,
                            workOffset,
                            axis,
                            distance,
                            clearance,
                            downInPhysicalMachine,
                            machineSupportsWAxis))
                .ObserveOn(schedulerProvider.Dispatcher);
            ProbeCommand = ReactiveCommand.Create(ExecuteProbe, probeEnabled);
            ProbeCommand.DisposeWith(cleanup_);

            // SelectedTarget is handled only here: axes and titles must be rebuilt before status
            // is recomputed, so the status merge below leaves the target out.
            // ShowWorkProbeActuator is computed, so its change is raised by hand.
            this.WhenAnyValue(x => x.SelectedTarget)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_ =>
                {
                    RebuildAxesForTarget();
                    UpdateTitles();
                    UpdateStatus();
                    this.RaisePropertyChanged(nameof(ShowWorkProbeActuator));
                })
                .DisposeWith(cleanup_);

            // Each source is mapped to Unit so streams of different types can merge; the status at
            // construction comes from the direct UpdateStatus call below.
            Observable.Merge(
                    mdiCommand_.EnabledObs.Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedWorkOffset).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedAxis).Select(_ => Unit.Default),
                    DistanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    ClearanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    workProbeDown.Select(_ => Unit.Default))
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_ => UpdateStatus())
                .DisposeWith(cleanup_);

            UpdateTitles();
            UpdateStatus();
        }

        private static System.Collections.Generic.IEnumerable<QuickProbeTarget> BuildTargets(
            ProbeOffsetController probeController,
            bool machineSupportsWAxis)
        {
            if (probeController == null)
            {
                yield break;
            }

            // A torch is listed only when an Ohmic-role probe exists with a non-negative
            // attachment; its default axis is W on W-capable machines, and Z otherwise.
            if (probeController.TryGetProbeByRole(ProbeRole.Ohmic, out _, out var torchProbe) &&
                torchProbe.AttachmentNumber >= 0)
            {
                yield return new QuickProbeTarget(
                    "Plasma Torch",
                    "G15",
                    torchProbe.AttachmentNumber,
                    false,
                    machineSupportsWAxis ? "W" : "Z");
            }

            if (probeController.TryGetProbeByRole(ProbeRole.WorkProbe, out _, out var workProbe) &&
                workProbe.AttachmentNumber >= 0)
            {
                yield return new QuickProbeTarget(
                    "Work Probe",
                    "G16",
                    workProbe.AttachmentNumber,
                    true);
            }
        }

        /// <summary>
        /// Picks the target's default axis word first, then the previously selected word, then the
        /// first entry. Because the default wins, switching targets resets the axis: the torch on a
        /// W machine gets choices Z and W and selects W. A null target gets the torch list and Z.
        /// </summary>
        private void RebuildAxesForTarget()
        {
            // Captured before Clear so the earlier choice can still be matched by its word.
            var selectedAxisWord = SelectedAxis?.AxisWord;
            AxisChoices.Clear();

            if (SelectedTarget?.IsWorkProbe == true)
            {
                AxisChoices.Add(new QuickProbeAxisChoice("X", "X"));
                AxisChoices.Add(new QuickProbeAxisChoice("Y", "Y"));
                AxisChoices.Add(new QuickProbeAxisChoice("Z", "Z"));
            }
            else
            {
                AxisChoices.Add(new QuickProbeAxisChoice("Z", "Z"));
                if (machineSupportsWAxis_)
                {
                    AxisChoices.Add(new QuickProbeAxisChoice("W", "W"));
                }
            }

            var defaultAxisWord = SelectedTarget?.IsWorkProbe == true
                ? "Z"
                : (SelectedTarget?.ProbeAxisWord ?? "Z");

            SelectedAxis = AxisChoices.FirstOrDefault(x => string.Equals(
                               x.AxisWord,
                               defaultAxisWord,
                               StringComparison.Ordinal)) ??
                           AxisChoices.FirstOrDefault(x => string.Equals(
                               x.AxisWord,
                               selectedAxisWord,
                               StringComparison.Ordinal)) ??
                           AxisChoices.FirstOrDefault();
        }

        /// <summary>
        /// For the torch the distance field means return height and must not be negative, so a
        /// negative value such as the -1.0 default becomes 0.15. The work probe keeps its search
        /// value and shows clearance.
        /// </summary>
        private void UpdateTitles()
        {
            var unit = UnitText;
            if (SelectedTarget?.IsWorkProbe == true)
            {
                DistanceTitle = FormattableString.Invariant($"Search ({unit})");
                ClearanceVisible = true;
            }
            else
            {
                DistanceTitle = FormattableString.Invariant($"Return Height ({unit})");
                ClearanceVisible = false;
                if (Distance < 0.0)
                {
                    DistanceVm.SetValue(0.15);
                }
            }
            // UnitText has no backing setter, so bindings are told here to reread it.
            this.RaisePropertyChanged(nameof(UnitText));
        }

        /// <summary>
        /// Computes the command's enabled state from the same conditions as GetStatusText. The work
        /// probe needs clearance of at least zero and the probe down, and accepts a search distance
        /// of either sign. The torch needs a distance of at least zero and axis Z, or W when the
        /// machine supports it.
        /// </summary>
        private static bool CanProbe(
            bool mdiEnabled,
            QuickProbeTarget target,
            WorkOffset workOffset,
            QuickProbeAxisChoice axis,
            double distance,
            double clearance,
            bool workProbeDown,
            bool machineSupportsWAxis)
        {
            if (!mdiEnabled || target == null || workOffset == null || axis == null)
            {
                return false;
            }

            if (target.IsWorkProbe)
            {
                return clearance >= 0.0 && workProbeDown;
            }

            return distance >= 0.0 &&
                   (string.Equals(axis.AxisWord, "Z", StringComparison.Ordinal) ||
                    (machineSupportsWAxis && string.Equals(axis.AxisWord, "W", StringComparison.Ordinal)));
        }

        private void UpdateStatus()
        {
            StatusText = GetStatusText();
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned; e.g. with MDI not ready
        /// that message shows even if the work probe is also up. An empty string means ready.
        /// </summary>
        private string GetStatusText()
        {
            if (!HasProbeTargets)
            {
                return "No probe targets are available.";
            }

            if (!HasWorkOffsets)
            {
                return "No work offsets are available.";
            }

            if (!mdiCommand_.Enabled)
            {
                return "MDI is not ready.";
            }

            if (SelectedTarget == null || SelectedWorkOffset == null || SelectedAxis == null)
            {
                return "Select a probe, work offset, and axis.";
            }

            if (SelectedTarget.IsWorkProbe && Clearance < 0.0)
            {
                return "Work probe clearance must be zero or greater.";
            }

            if (SelectedTarget.IsWorkProbe &&
                workProbeActuator_?.IsDown != true)
            {
                return "Work probe must be down before probing.";
            }

            if (!SelectedTarget.IsWorkProbe && Distance < 0.0)
            {
                return "Torch return height must be zero or greater.";
            }

            return string.Empty;
        }

        /// <summary>
        /// Rechecks readiness, so a call made while inputs are invalid sends nothing and leaves the
        /// status text unchanged.
        /// </summary>
        private void ExecuteProbe()
        {
            var status = GetStatusText();
            if (!string.IsNullOrWhiteSpace(status))
            {
                return;
            }

            // The lines go in this order: the selected offset's name on its own line, then M106
            // with the target's attachment number, then the probe move, each with the same 120000
            // and flag arguments.
            mdiCommand_.Execute(new MachineMdiCommand(SelectedWorkOffset.Name, 120000, true, true));
            mdiCommand_.Execute(new MachineMdiCommand(
                FormattableString.Invariant($"M106 P{SelectedTarget.AttachmentNumber} L2"),
                120000,
                true,
                true));
            mdiCommand_.Execute(new MachineMdiCommand(BuildProbeCommand(), 120000, true, true));
            StatusText = "Probe command sent.";
        }

        /// <summary>
        /// Example: work probe on Z on a W-capable machine, user unit mm, search -1, clearance 0.1,
        /// assuming conversion factors of 1 and 1/25.4. This gives G16 Z[#&lt;_metric&gt;*-1 +
        /// #&lt;_imperial&gt;*-0.03937008] R[#&lt;_metric&gt;*0.1 + #&lt;_imperial&gt;*0.00393701]
        /// L1. A torch on W at 0.15 in gives G15 W[#&lt;_metric&gt;*3.81 + #&lt;_imperial&gt;*0.15]
        /// L1.
        /// </summary>
        private string BuildProbeCommand()
        {
            var requestLinkedOffsetFields = ShouldRequestLinkedOffsets(
                SelectedTarget,
                SelectedAxis,
                machineSupportsWAxis_)
                ? " L1"
                : string.Empty;

            if (SelectedTarget.IsWorkProbe)
            {
                return FormattableString.Invariant(
                    $"{SelectedTarget.GcodeFamily} {SelectedAxis.AxisWord}{FormatLengthExpression(Distance)} R{FormatLengthExpression(Clearance)}{requestLinkedOffsetFields}");
            }

            return FormattableString.Invariant(
                $"{SelectedTarget.GcodeFamily} {SelectedAxis.AxisWord}{FormatLengthExpression(Distance)}{requestLinkedOffsetFields}");
        }

        /// <summary>
        /// L1 is added only on W-capable machines, and then for a torch on any axis or for the work
        /// probe on Z, with case ignored; work-probe X or Y moves never get it.
        /// </summary>
        internal static bool ShouldRequestLinkedOffsets(
            QuickProbeTarget target,
            QuickProbeAxisChoice axis,
            bool machineSupportsWAxis)
        {
            if (!machineSupportsWAxis || target == null || axis == null)
            {
                return false;
            }

            return !target.IsWorkProbe ||
                   string.Equals(axis.AxisWord, "Z", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Converts the user value to millimetres and inches and emits a sum weighted by the
        /// interpreter's _metric and _imperial flags. The flag that is set picks the term matching
        /// the active unit mode, so one line serves both modes.
        /// </summary>
        private string FormatLengthExpression(double valueInUserUnits)
        {
            var unit = unitProvider_.GetUserUnit(UnitDetailType.Linear);
            var mm = unitProvider_.GetUnitByAbbreviation("mm");
            var inch = unitProvider_.GetUnitByAbbreviation("in");
            var metric = valueInUserUnits * unit.GetConversionTo(mm);
            var imperial = valueInUserUnits * unit.GetConversionTo(inch);
            return FormattableString.Invariant(
                $"[#<_metric>*{FormatNumber(metric)} + #<_imperial>*{FormatNumber(imperial)}]");
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator on any locale; it writes up to
        /// eight decimals and drops trailing zeros, e.g. 0.10 prints as 0.1.
        /// </summary>
        private static string FormatNumber(double value)
        {
            return value.ToString("0.########", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This is a field initializer, so it exists before the constructor body registers the
        /// command and subscriptions with it.
        /// </summary>
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

        public ObservableCollection<QuickProbeTarget> ProbeTargets { get; }
        public ObservableCollection<QuickProbeAxisChoice> AxisChoices { get; } =
            new ObservableCollection<QuickProbeAxisChoice>();
        public ObservableCollection<WorkOffset> WorkOffsets { get; }
        public TitledDoubleTextBoxVm DistanceVm { get; }
        public TitledDoubleTextBoxVm ClearanceVm { get; }
        public ReactiveCommand<Unit, Unit> ProbeCommand { get; }

        public QuickProbeTarget SelectedTarget
        {
            get { return selectedTarget_; }
            set { this.RaiseAndSetIfChanged(ref selectedTarget_, value); }
        }

        public WorkOffset SelectedWorkOffset
        {
            get { return selectedWorkOffset_; }
            set { this.RaiseAndSetIfChanged(ref selectedWorkOffset_, value); }
        }

        public QuickProbeAxisChoice SelectedAxis
        {
            get { return selectedAxis_; }
            set { this.RaiseAndSetIfChanged(ref selectedAxis_, value); }
        }

        public string StatusText
        {
            get { return statusText_; }
            private set { this.RaiseAndSetIfChanged(ref statusText_, value); }
        }

        public string DistanceTitle
        {
            get { return distanceTitle_; }
            private set { this.RaiseAndSetIfChanged(ref distanceTitle_, value); }
        }

        public bool ClearanceVisible
        {
            get { return clearanceVisible_; }
            private set { this.RaiseAndSetIfChanged(ref clearanceVisible_, value); }
        }

        /// <summary>
        /// Empty when no user linear unit is available, so titles then read e.g. "Search ()".
        /// </summary>
        public string UnitText
        {
            get
            {
                return unitProvider_.GetUserUnit(UnitDetailType.Linear)?.Abbreviation ?? string.Empty;
            }
        }

        /// <summary>
        /// Raw values from the text boxes, in the user's linear unit.
        /// </summary>
        private double Distance => DistanceVm.UserInput.Value;
        private double Clearance => ClearanceVm.UserInput.Value;
        /// <summary>
        /// This class fills both collections only in its constructor, so these reflect what was
        /// found at construction.
        /// </summary>
        public bool HasProbeTargets => ProbeTargets.Count > 0;
        public bool HasWorkOffsets => WorkOffsets.Count > 0;
        public WorkProbeActuatorVm WorkProbeActuator => workProbeActuator_;
        public bool ShowWorkProbeActuator => SelectedTarget?.IsWorkProbe == true && WorkProbeActuator != null;

        /// <summary>
        /// Without a user linear unit, both inputs keep their default unit label and format.
        /// </summary>
        private void AssignLinearInputFormat()
        {
            var unit = unitProvider_.GetUserUnit(UnitDetailType.Linear);
            if (unit == null)
            {
                return;
            }

            var valueFormat = unitProvider_.GetValueFormat(unit);
            DistanceVm.SetDisplayUnits(unit.Abbreviation);
            ClearanceVm.SetDisplayUnits(unit.Abbreviation);
            DistanceVm.SetValueFormat(
                valueFormat.BaseFormatString,
                valueFormat.BasePrecision);
            ClearanceVm.SetValueFormat(
                valueFormat.BaseFormatString,
                valueFormat.BasePrecision);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag makes repeated calls no-ops; disposing the composite releases ProbeCommand and
        /// every subscription registered with DisposeWith.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed_)
            {
                return;
            }

            if (disposing)
            {
                cleanup_.Dispose();
            }

            disposed_ = true;
        }
    }
}
