/*
 * Builds a probing program that locates the center of a feature along X or Y, saves it as a new NC
 * file, and shows the measured results after the machine runs it. The user's inputs (probe, work
 * offset, axis and five distances) feed three things: validation text, a fingerprint string for
 * GeneratedWizardProgramGuard, and the enable state of GenerateProgram. These subscriptions are
 * created only when the view is activated. Generating writes the G-code text in one pass and hands
 * it to the file handler, whose callback marks the program as generated. Results arrive through
 * numbered parameters and are shown only when a counter parameter rises above the last value seen.
 */
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Cnc.Workspaces;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using Solsarel.Cnc.Configuration;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards
{
    /// <summary>
    /// View model for the axis-center probing wizard; it also implements the generated-program
    /// wizard contract, so the guard can lock inputs while its program is current.
    /// </summary>
    public class ProbeAxisCenterWizardVm : VmBase, IGeneratedProgramWizardVm
    {
        /// <summary>
        /// Default value of Description; lines are separated by CRLF.
        /// </summary>
        public const string DescriptionText = "Jog the probe near the nominal centerline.\r\nEnter the drop-point span, search distance, Z clearance, and probe height.\r\nGenerate the program, switch to the machine operation workspace, and press Run.";

        private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
        private readonly IUnitDetailProvider units_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private readonly INcParameterProvider paramProvider_;
        private readonly IWorkOffsetController workOffsetController_;
        private readonly TiltHeadController tiltHeadController_;
        /// <summary>
        /// Can be null. It matters only when a tilt-head configuration exists, and a faked axis is
        /// treated as no W axis at all.
        /// </summary>
        private readonly MachineAxisConfig wAxisConfig_;
        /// <summary>
        /// Built once in the constructor and shared by validation, the generate button and the
        /// file-created callback, so they all agree on whether the current inputs already have a
        /// program.
        /// </summary>
        private readonly GeneratedWizardProgramGuard programGuard_;

        /// <summary>
        /// Null until the first AssignLinearUnits call. All field values and the generated text are
        /// expressed in this unit.
        /// </summary>
        private UnitDetail activeLinearUnit_;
        /// <summary>
        /// Highest result counter already handled. It is seeded on activation so that results left
        /// over from earlier runs are never shown.
        /// </summary>
        private double observedResultCounter_;

        private string description_ = DescriptionText;
        public string Description
        {
            get => description_;
            set => this.RaiseAndSetIfChanged(ref description_, value);
        }

        public string GenerateTitle => Translator.Translate("Generate");
        public string ProbeTargetTitle => Translator.Translate("Probe");
        public string WorkOffsetTitle => Translator.Translate("Work Offset");
        public string AxisTitle => Translator.Translate("Axis");
        public string UpdateWorkOffsetTitle => Translator.Translate("Update work offset");
        public string GeneratedNgcTitle => Translator.Translate("Generated Program");
        public string ResultsTitle => Translator.Translate("Results");
        public string CenterTitle => Translator.Translate("Center");
        public string MeasuredSpanTitle => Translator.Translate("Measured Span");
        public string CenterErrorTitle => Translator.Translate("Center Error");
        public string SurfaceTitle => Translator.Translate("Surfaces");

        public IReadOnlyList<ProbeCycleTarget> ProbeTargets { get; }
        public IReadOnlyList<WorkOffset> WorkOffsets { get; }
        public IReadOnlyList<ProbeAxisCenterChoice> AxisChoices { get; }
        public TitledDoubleTextBoxVm SpanVm { get; }
        public TitledDoubleTextBoxVm SearchDistanceVm { get; }
        public TitledDoubleTextBoxVm ClearanceVm { get; }
        public TitledDoubleTextBoxVm ZClearanceVm { get; }
        public TitledDoubleTextBoxVm ZProbeHeightVm { get; }
        public TitledValueVm<bool> UpdateWorkOffsetVm { get; }

        private string debugProgramText_ = string.Empty;
        public string DebugProgramText
        {
            get => debugProgramText_;
            private set => this.RaiseAndSetIfChanged(ref debugProgramText_, value);
        }

        private ProbeCycleTarget selectedProbeTarget_;
        public ProbeCycleTarget SelectedProbeTarget
        {
            get => selectedProbeTarget_;
            set => this.RaiseAndSetIfChanged(ref selectedProbeTarget_, value);
        }

        private WorkOffset selectedWorkOffset_;
        public WorkOffset SelectedWorkOffset
        {
            get => selectedWorkOffset_;
            set => this.RaiseAndSetIfChanged(ref selectedWorkOffset_, value);
        }

        private ProbeAxisCenterChoice selectedAxis_;
        public ProbeAxisCenterChoice SelectedAxis
        {
            get => selectedAxis_;
            set => this.RaiseAndSetIfChanged(ref selectedAxis_, value);
        }

        private string inputStatusText_ = string.Empty;
        public string InputStatusText
        {
            get => inputStatusText_;
            private set => this.RaiseAndSetIfChanged(ref inputStatusText_, value);
        }
        /// <summary>
        /// Derived from InputStatusText, so its change notification is raised by hand in the
        /// activation block.
        /// </summary>
        public bool HasInputStatus => !string.IsNullOrWhiteSpace(InputStatusText);
        /// <summary>
        /// Falls back to allowing input and to "not current" when no guard is present.
        /// </summary>
        public bool InputsEnabled => programGuard_?.InputsEnabled ?? true;
        public bool GeneratedProgramIsCurrent => programGuard_?.GeneratedProgramIsCurrent ?? false;

        private bool hasResult_;
        public bool HasResult
        {
            get => hasResult_;
            private set => this.RaiseAndSetIfChanged(ref hasResult_, value);
        }

        private string centerText_ = string.Empty;
        public string CenterText
        {
            get => centerText_;
            private set => this.RaiseAndSetIfChanged(ref centerText_, value);
        }

        private string measuredSpanText_ = string.Empty;
        public string MeasuredSpanText
        {
            get => measuredSpanText_;
            private set => this.RaiseAndSetIfChanged(ref measuredSpanText_, value);
        }

        private string centerErrorText_ = string.Empty;
        public string CenterErrorText
        {
            get => centerErrorText_;
            private set => this.RaiseAndSetIfChanged(ref centerErrorText_, value);
        }

        private string surfaceText_ = string.Empty;
        public string SurfaceText
        {
            get => surfaceText_;
            private set => this.RaiseAndSetIfChanged(ref surfaceText_, value);
        }

        /// <summary>
        /// Assigned inside the activation block, so it is null until the view is first activated
        /// and is rebuilt on each activation.
        /// </summary>
        public ReactiveCommand<Unit, Unit> GenerateProgram { get; private set; }

        public ProbeAxisCenterWizardVm(ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            IUnitDetailProvider units,
            ICommandHandler<CreateNcFileCommand> fileHandler,
            ICommandHandler<LockKeysCommand> keyLocker,
            ProbeOffsetController probeOffsetController,
            INcParameterProvider paramProvider,
            IWorkOffsetController workOffsetController,
            MachineNcProgramWorkspace ncWorkspace,
            IAutoController autoController,
            TiltHeadController tiltHeadController,
            MachineAxisConfig wAxisConfig) : base(schedulerProvider, translator)
        {
            // Every dependency is required except tiltHeadController and wAxisConfig, which may be
            // null and only turn off the W-axis startup logic.
            units_ = units ?? throw new ArgumentNullException(nameof(units));
            fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            // Used only to build ProbeTargets below, so it is checked but not stored.
            if (probeOffsetController is null)
                throw new ArgumentNullException(nameof(probeOffsetController));
            paramProvider_ = paramProvider ?? throw new ArgumentNullException(nameof(paramProvider));
            workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            tiltHeadController_ = tiltHeadController;
            wAxisConfig_ = wAxisConfig;

            // The guard gets a callback that rebuilds the fingerprint on demand and a sink that
            // writes its messages into InputStatusText.
            programGuard_ = new GeneratedWizardProgramGuard(
                SchedulerProvider,
                Translator,
                ncWorkspace,
                autoController,
                BuildCurrentFingerprint,
                text => InputStatusText = text);

            Title = Translator.Translate("Probe Axis Center");

            // Span, search distance and horizontal retract have a minimum of 1E-6, so they must be
            // positive. The two Z fields accept any value, because they are only checked against
            // each other.
            SpanVm = new TitledDoubleTextBoxVm(Translator.Translate("Drop Span"), SchedulerProvider, Translator, 1E-6, double.MaxValue);
            // Defaults are inch values, to match the inch unit assigned just below.
            SpanVm.SetValue(1);
            SearchDistanceVm = new TitledDoubleTextBoxVm(Translator.Translate("Search Distance"), SchedulerProvider, Translator, 1E-6, double.MaxValue);
            SearchDistanceVm.SetValue(1);
            ClearanceVm = new TitledDoubleTextBoxVm(Translator.Translate("Horizontal Retract"), SchedulerProvider, Translator, 1E-6, double.MaxValue);
            ClearanceVm.SetValue(0.1);
            ZClearanceVm = new TitledDoubleTextBoxVm(Translator.Translate("Z Clearance"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            ZClearanceVm.SetValue(0.5);
            ZProbeHeightVm = new TitledDoubleTextBoxVm(Translator.Translate("Z Probe Height"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            ZProbeHeightVm.SetValue(0);

            UpdateWorkOffsetVm = new TitledValueVm<bool>
            {
                Title = UpdateWorkOffsetTitle,
                Value = true
            };

            ProbeTargets = ProbeCycleTarget.BuildTargets(Translator, probeOffsetController);
            SelectedProbeTarget = ProbeCycleTarget.GetDefaultTarget(ProbeTargets);
            WorkOffsets = workOffsetController_.Offsets.Items.OrderBy(x => x.Index).ToList();
            AxisChoices = new List<ProbeAxisCenterChoice>
            {
                new ProbeAxisCenterChoice("X", "X"),
                new ProbeAxisCenterChoice("Y", "Y")
            };
            SelectedAxis = AxisChoices.FirstOrDefault();

            // Starts in inches so the defaults above have a known unit. Activation then converts
            // them to the user's positional unit; with a factor of 25.4, a span of 1 becomes 25.4.
            AssignLinearUnits(units_.GetUnitByAbbreviation("in"));

            this.WhenActivated(disposables =>
            {
                // Runs the unit conversion, work-offset selection and counter seeding without the
                // guard treating them as user edits that would make a generated program stale.
                programGuard_.SuppressInvalidation(() =>
                {
                    AssignLinearUnits(units_.GetUserUnit(UnitDetailType.Positional));
                    SelectedWorkOffset = WizardHelpers.SelectActiveWorkOffset(WorkOffsets, workOffsetController_);
                    // Records the current counter so that only runs finishing after activation
                    // fill in the results.
                    observedResultCounter_ = ReadResultParam(4799);
                });

                // Every change to the counter parameter triggers a result check on the dispatcher.
                paramProvider_.NumberedParameters.Watch(4799)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => PopulateResultsIfCurrentRun())
                    .DisposeWith(disposables);

                // One tick for any change to probe, offset, axis or the five numeric fields. It
                // drives both the status text and the guard.
                var inputRecalculated = Observable.Merge(
                    this.WhenAnyValue(x => x.SelectedProbeTarget).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedWorkOffset).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedAxis).Select(_ => Unit.Default),
                    SpanVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    SearchDistanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    ClearanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    ZClearanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    ZProbeHeightVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default));

                inputRecalculated
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => UpdateInputStatus())
                    .DisposeWith(disposables);

                // The guard gets the same change stream, so any input edit can invalidate a
                // previously generated program.
                programGuard_.Activate(inputRecalculated, disposables);
                // InputsEnabled and GeneratedProgramIsCurrent are computed from the guard, so its
                // changes must be forwarded as this object's own notifications for bindings to
                // update.
                programGuard_.WhenAnyValue(x => x.InputsEnabled)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(InputsEnabled)))
                    .DisposeWith(disposables);
                programGuard_.WhenAnyValue(x => x.GeneratedProgramIsCurrent)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(GeneratedProgramIsCurrent)))
                    .DisposeWith(disposables);

                // Enabled only when file creation is available, inputs are unlocked, no current
                // program exists for these inputs, and every selection and value passes the same
                // rules as GetInputValidationMessage. Generating twice therefore requires an input
                // change in between.
                var canGenerate = fileHandler_.EnabledObs
                    .CombineLatest(
                        this.WhenAnyValue(x => x.SelectedProbeTarget),
                        this.WhenAnyValue(x => x.SelectedWorkOffset),
                        this.WhenAnyValue(x => x.SelectedAxis),
                        this.WhenAnyValue(x => x.InputsEnabled),
                        this.WhenAnyValue(x => x.GeneratedProgramIsCurrent),
                        SpanVm.UserInput.WhenAnyValue(x => x.Value),
                        SearchDistanceVm.UserInput.WhenAnyValue(x => x.Value),
                        ClearanceVm.UserInput.WhenAnyValue(x => x.Value),
                        ZClearanceVm.UserInput.WhenAnyValue(x => x.Value),
                        ZProbeHeightVm.UserInput.WhenAnyValue(x => x.Value),
                        (enabled, target, offset, axis, inputsEnabled, generatedCurrent, span, search, clearance, zclear, zprobe) =>
                            enabled &&
                            inputsEnabled &&
                            !generatedCurrent &&
                            target?.IsValid == true &&
                            offset != null &&
                            axis != null &&
                            InputsAreValid(span, search, clearance, zclear, zprobe))
                    .ObserveOn(SchedulerProvider.Dispatcher);

                GenerateProgram = ReactiveCommand.Create(GenerateProgramContent, canGenerate).DisposeWith(disposables);

                this.WhenAnyValue(x => x.InputStatusText)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(HasInputStatus)))
                    .DisposeWith(disposables);
                // Sets the status once right away instead of waiting for the first input change.
                UpdateInputStatus();
            });
        }

        /// <summary>
        /// Converts the five numeric fields from the previous unit to newUnit, and sets their unit
        /// label and display format. With no previous unit the factor is 1.0, so values stay as
        /// they are. Assigning the same unit again returns early, which avoids converting the
        /// values twice.
        /// </summary>
        private void AssignLinearUnits(UnitDetail newUnit)
        {
            if (activeLinearUnit_ == newUnit)
                return;

            var oldUnit = activeLinearUnit_;
            var format = units_.GetValueFormat(newUnit);
            var conversion = oldUnit?.GetConversionTo(newUnit) ?? 1.0;

            WizardHelpers.ConvertToNewFormat(SpanVm, conversion, newUnit.Abbreviation, format.BaseFormatString, format.BasePrecision);
            WizardHelpers.ConvertToNewFormat(SearchDistanceVm, conversion, newUnit.Abbreviation, format.BaseFormatString, format.BasePrecision);
            WizardHelpers.ConvertToNewFormat(ClearanceVm, conversion, newUnit.Abbreviation, format.BaseFormatString, format.BasePrecision);
            WizardHelpers.ConvertToNewFormat(ZClearanceVm, conversion, newUnit.Abbreviation, format.BaseFormatString, format.BasePrecision);
            WizardHelpers.ConvertToNewFormat(ZProbeHeightVm, conversion, newUnit.Abbreviation, format.BaseFormatString, format.BasePrecision);

            activeLinearUnit_ = newUnit;
        }

        /// <summary>
        /// Validates again before writing anything, because the command may run after inputs
        /// changed. Any message stops generation and stays visible.
        /// </summary>
        private void GenerateProgramContent()
        {
            InputStatusText = GetInputValidationMessage();
            if (!string.IsNullOrWhiteSpace(InputStatusText))
                return;

            // Clears old results so they aren't mistaken for the output of the new program.
            HasResult = false;

            var unitFormat = units_.GetValueFormat(activeLinearUnit_).BaseFormatString;
            // Falls back to the controller's active offset. If that is also null, index 0 maps to
            // G54 through the default branch.
            var activeOffset = SelectedWorkOffset ?? workOffsetController_.GetActiveOffset();
            var workOffsetCode = GetWorkOffsetCode(activeOffset?.Index ?? 0);
            var axisWord = SelectedAxis?.AxisWord ?? "X";
            // When the offset should not be updated, " L1" is appended to the cycle line;
            // otherwise nothing is added.
            var updateLWord = UpdateWorkOffsetVm.Value ? string.Empty : " L1";

            TiltHeadConfig tiltConfig = null;
            if (tiltHeadController_ != null)
                tiltConfig = tiltHeadController_.TiltHeadConfig;

            var sb = new StringBuilder();
            sb.AppendLine("(Probe Axis Center)");
            WizardHelpers.AppendSingleUseProgramMarker(sb);
            WizardHelpers.AppendWorkProbeDownRequirement(sb, SelectedProbeTarget);
            sb.AppendLine($"(Probe {SelectedProbeTarget?.DisplayName ?? string.Empty})");
            sb.AppendLine($"(Work Offset G{workOffsetCode})");
            sb.AppendLine($"(Axis {axisWord})");
            sb.AppendLine($"(Drop Span {WizardHelpers.GetDoubleAsInvariantString(SpanVm.UserInput.Value, unitFormat)} {activeLinearUnit_.Abbreviation})");
            sb.AppendLine($"(Search Distance {WizardHelpers.GetDoubleAsInvariantString(SearchDistanceVm.UserInput.Value, unitFormat)} {activeLinearUnit_.Abbreviation})");
            // Safe-start modal line. Its G54 is replaced by the G{workOffsetCode} line written
            // afterward, so the selected offset is the one in effect.
            sb.AppendLine("G17 G80 G90 G40 G54 G94");

            // 0.0254 mm equals 0.001 in, so the blend tolerance is the same physical size in
            // either unit.
            var blendTolerance = activeLinearUnit_.Abbreviation == "mm" ? 0.0254 : 0.001;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "G64 P{0:F3}", blendTolerance));
            sb.AppendLine();

            // Any abbreviation other than "mm" produces G20, which means inches.
            if (activeLinearUnit_.Abbreviation == "mm")
                sb.AppendLine("G21 (Units: " + activeLinearUnit_.Abbreviation + ")");
            else
                sb.AppendLine("G20 (Units: " + activeLinearUnit_.Abbreviation + ")");

            sb.AppendLine($"G{workOffsetCode}");

            // A work probe is enabled by its attachment command. Any other target uses its tool
            // offset command and the shared startup sequence.
            if (SelectedProbeTarget.IsWorkProbe)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "M106 P{0} L2", SelectedProbeTarget.AttachmentNumber));
                if (SelectedProbeTarget.EnableMCode > 0)
                    sb.AppendLine(SelectedProbeTarget.EnableProbeCommand);
            }
            else
            {
                sb.AppendLine(SelectedProbeTarget.ToolOffsetCommand);
                // A W move or second show is considered only when both a tilt config and a real
                // (not faked) W axis exist.
                bool tiltable = tiltConfig != null && wAxisConfig_ != null && !wAxisConfig_.AxisIsFaked;
                bool needsWMove = tiltable && SelectedProbeTarget.UsesWAxis;
                bool needsSecondShow = tiltable && !SelectedProbeTarget.UsesWAxis;
                var wPosition = 0.0;
                if (needsWMove)
                {
                    // The plasma-cut W position is stored in the joint offset's linear units, so
                    // it is converted to the active unit before it is written.
                    var jointConv = tiltConfig.Joint1Offset.Value.LinearUnits.GetConversionTo(activeLinearUnit_);
                    wPosition = tiltConfig.WPlasmaCutPosition.Value * jointConv;
                }
                WizardHelpers.AppendProbeStartup(
                    sb,
                    SelectedProbeTarget,
                    needsWMove,
                    needsSecondShow,
                    false,
                    true,
                    "paxis_centerline_move",
                    WizardHelpers.GetDoubleAsInvariantString(wPosition, unitFormat));
            }

            sb.AppendLine();
            // Main cycle line. For example, axis X, span 2, search 0.5, retract 0.1, Z clearance
            // 0.5, probe height 0, offset G54 and update on give "<probe command> X2 D0.5 R0.1
            // E0.5 Z0 Q54", with digits as the unit format renders them.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "{0} {1}{2} D{3} R{4} E{5} Z{6} Q{7}{8}",
                SelectedProbeTarget.GetProbeCommand(7),
                axisWord,
                WizardHelpers.GetDoubleAsInvariantString(SpanVm.UserInput.Value, unitFormat),
                WizardHelpers.GetDoubleAsInvariantString(SearchDistanceVm.UserInput.Value, unitFormat),
                WizardHelpers.GetDoubleAsInvariantString(ClearanceVm.UserInput.Value, unitFormat),
                WizardHelpers.GetDoubleAsInvariantString(ZClearanceVm.UserInput.Value, unitFormat),
                WizardHelpers.GetDoubleAsInvariantString(ZProbeHeightVm.UserInput.Value, unitFormat),
                workOffsetCode,
                updateLWord));
            // The 7 and 6 passed here match the mCode and value-count checks in
            // PopulateResultsIfCurrentRun.
            WizardResultScratch.AppendCommit(sb, 7, "#<_value>", 6);

            // Probe disable is written only for targets that define a disable M-code, just before
            // M2 ends the program.
            if (SelectedProbeTarget.DisableMCode > 0)
                sb.AppendLine(SelectedProbeTarget.DisableProbeCommand);

            sb.AppendLine("M2");

            var text = sb.ToString();
            DebugProgramText = text;

            // The guard is marked as generated only through the file-created callback, so a failed
            // file creation leaves the inputs unlocked.
            fileHandler_.Execute(new CreateNcFileCommand(
                text,
                "axiscenter",
                progress: null,
                fileCreated: programGuard_.MarkGenerated));
        }

        /// <summary>
        /// Joins every input, including the unit and the update flag, into one string with
        /// invariant culture and round-trip ("R") number formatting. Any edit, even in the last
        /// digit, therefore produces a different fingerprint.
        /// </summary>
        private string BuildCurrentFingerprint()
        {
            return FormattableString.Invariant(
                $"{activeLinearUnit_?.Abbreviation}|{SelectedProbeTarget?.AttachmentNumber}|{SelectedProbeTarget?.ToolNumber}|{SelectedProbeTarget?.GcodeFamily}|{SelectedWorkOffset?.Index}|{SelectedAxis?.AxisWord}|{SpanVm.UserInput.Value:R}|{SearchDistanceVm.UserInput.Value:R}|{ClearanceVm.UserInput.Value:R}|{ZClearanceVm.UserInput.Value:R}|{ZProbeHeightVm.UserInput.Value:R}|{UpdateWorkOffsetVm.Value}");
        }

        /// <summary>
        /// Accepts a result only when the counter has risen, the parameter at 4700 rounds to 1, the
        /// one at 4701 rounds to 7, and the count at 4704 is at least 6. Then it formats center,
        /// span, surfaces, updated flag and error from 4705 to 4710.
        /// </summary>
        private void PopulateResultsIfCurrentRun()
        {
            var counter = ReadResultParam(4799);
            // Equal or lower counters are ignored, including repeated notifications and the value
            // seeded on activation.
            if (counter <= observedResultCounter_)
                return;

            // Stored before the remaining checks, so a rejected result is not examined again on
            // the next notification.
            observedResultCounter_ = counter;
            // Values are rounded before the integer comparisons, so small floating-point noise in
            // the parameters does not cause a rejection.
            var digital = (int)Math.Round(ReadResultParam(4700));
            if (digital != 1)
                return;

            var mCode = (int)Math.Round(ReadResultParam(4701));
            if (mCode != 7)
                return;

            var valueCount = (int)Math.Round(ReadResultParam(4704));
            if (valueCount < 6)
                return;

            // Labels use the user's current positional unit, not activeLinearUnit_.
            var unit = units_.GetUserUnit(UnitDetailType.Positional).Abbreviation;
            var center = ReadResultParam(4705);
            var span = ReadResultParam(4706);
            var surfaceA = ReadResultParam(4707);
            var surfaceB = ReadResultParam(4708);
            // Any value above 0.5 counts as updated.
            var updated = ReadResultParam(4709) > 0.5;
            var error = ReadResultParam(4710);

            HasResult = true;
            CenterText = FormattableString.Invariant($"{center:0.0000} {unit}");
            MeasuredSpanText = FormattableString.Invariant($"{span:0.0000} {unit}");
            // The sign is always shown: 0.0012 becomes "+0.0012" and -0.003 becomes "-0.0030". The
            // suffix tells whether the offset was written or only reported.
            CenterErrorText = updated
                ? FormattableString.Invariant($"{error:+0.0000;-0.0000} {unit}   updated")
                : FormattableString.Invariant($"{error:+0.0000;-0.0000} {unit}   report only");
            SurfaceText = FormattableString.Invariant($"A {surfaceA:0.0000}   B {surfaceB:0.0000} {unit}");
        }

        private void UpdateInputStatus()
        {
            InputStatusText = GetInputValidationMessage();
        }

        /// <summary>
        /// Checks run in a fixed order and only the first failure is returned. An empty string
        /// means every input is acceptable.
        /// </summary>
        private string GetInputValidationMessage()
        {
            if (SelectedProbeTarget is null)
                return Translator.Translate("No probe is available.");
            if (!SelectedProbeTarget.IsValid)
                return SelectedProbeTarget.InvalidReason;
            if (SelectedWorkOffset == null)
                return Translator.Translate("Select a work offset.");
            if (SelectedAxis is null)
                return Translator.Translate("Select an axis.");
            if (SpanVm.UserInput.Value <= 0)
                return Translator.Translate("Drop span must be greater than zero.");
            if (SearchDistanceVm.UserInput.Value <= 0)
                return Translator.Translate("Search distance must be greater than zero.");
            if (ClearanceVm.UserInput.Value <= 0)
                return Translator.Translate("Horizontal retract must be greater than zero.");
            // Equal values fail, so the clearance must lie strictly above the probe height.
            if (ZClearanceVm.UserInput.Value <= ZProbeHeightVm.UserInput.Value)
                return Translator.Translate("Z clearance must be above Z probe height.");
            return string.Empty;
        }

        /// <summary>
        /// Repeats the numeric rules of GetInputValidationMessage for the canGenerate stream, which
        /// only receives the raw values.
        /// </summary>
        private static bool InputsAreValid(double span, double search, double clearance, double zclear, double zprobe)
        {
            return span > 0 &&
                search > 0 &&
                clearance > 0 &&
                zclear > zprobe;
        }

        /// <summary>
        /// A missing parameter reads as 0.0. A counter that was never set therefore stays at 0 and
        /// never exceeds a seeded 0.
        /// </summary>
        private double ReadResultParam(int address)
        {
            var parameter = paramProvider_.NumberedParameters.Lookup(address);
            return parameter.HasValue ? parameter.Value.Value : 0.0;
        }

        /// <summary>
        /// Maps offset indices 1 to 9 onto G54 through G59.3. Any other index, including 0, falls
        /// back to G54.
        /// </summary>
        private static string GetWorkOffsetCode(int index)
        {
            switch (index)
            {
                case 1: return "54";
                case 2: return "55";
                case 3: return "56";
                case 4: return "57";
                case 5: return "58";
                case 6: return "59";
                case 7: return "59.1";
                case 8: return "59.2";
                case 9: return "59.3";
                default: return "54";
            }
        }

        /// <summary>
        /// Sends a lock request with this wizard as the owner. UnlockKeys sends the matching
        /// release.
        /// </summary>
        public void LockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, true));
        }

        public void UnlockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, false));
        }
    }
}
