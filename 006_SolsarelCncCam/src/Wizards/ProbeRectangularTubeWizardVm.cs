/*
 * Builds a G-code program that probes a rectangular tube on the rotary axis at one or more
 * locations and hands it to the NC file handler. It later reads back the results that program
 * leaves in numbered parameters. The input boxes feed one merged validationInputs stream, which
 * drives the status text, the Generate command's enabled state and the
 * GeneratedWizardProgramGuard; the guard compares BuildCurrentFingerprint with the program last
 * generated. GenerateProgramContent writes the header, the probe startup, the station loop and the
 * result commit. A watch on #4799 calls PopulateResultsIfCurrentRun, which accepts a run only when
 * the counter has risen and the version, routine id and value count all match. It then fills the
 * insight panel with the centre correction, the size and any stabilizer plate move.
 */
using DynamicData;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards
{
    /// <summary>
    /// Generates a program for probing a rectangular tube on the rotary axis with the rectangular
    /// tube cycle (G15.1 / G16.1), at one or more locations along the tube, and shows the centre
    /// corrections it reports. The counterpart of <see cref="ProbeRoundTubeWizardVm"/>, with the
    /// same station payload: a header of four values, the first location's snapshot of
    /// <see cref="SnapshotValueCount"/> values, and from offset 25 a row of nine per location.
    /// </summary>
    public class ProbeRectangularTubeWizardVm : VmBase, IGeneratedProgramWizardVm, IWizardInsightSource
    {
        public const string DescriptionText =
            "Enter the tube parameters and press generate.\r\n" +
            "Switch to the generated program in a machine operation workspace.\r\n" +
            "Rotate the tube until a flat side points upward.\r\n" +
            "Jog the probe above the center of the tube. Press Run.";

        /// <summary>
        /// Snapshot of the cycle at the first location (from #4705): H and Z centre, measured width,
        /// H deviations at 0/90/180/270, Z deviations at the same angles, side spans at the same
        /// angles, measured height, and 1 when the centreline was assigned.
        /// </summary>
        private const int SnapshotValueCount = 17;
        /// <summary>
        /// The header occupies #4705-#4708 after the loop: location count, stabilizer offset,
        /// location spacing, and the saved centreline flag. The snapshot is written just after it,
        /// shifted up by four to #4709-#4725.
        /// </summary>
        private const int HeaderValueCount = 4;
        /// <summary>
        /// Rows begin 25 values past #4705, which leaves room after the 4 header values and the 17
        /// snapshot values (#4705-#4725).
        /// </summary>
        private const int RowStartOffset = 25;
        /// <summary>
        /// Row r starts at 4730 + 9r. With MaxStationCount 7 the last row spans #4784-#4792, which
        /// is below the #4799 counter this view model watches.
        /// </summary>
        private const int RowStartAddress = 4705 + RowStartOffset;
        /// <summary>
        /// Each row holds the location's distance along the tube (index times spacing), then four H
        /// deviations and four Z deviations copied from #4708-#4715.
        /// </summary>
        private const int RowValueCount = 9;
        /// <summary>
        /// Bounds both the input check in GetInputValidationMessage and the location count read
        /// back from #4705 before results are used.
        /// </summary>
        private const int MaxStationCount = 7;

        private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
        private readonly IUnitDetailProvider units_;
        private readonly MachineAxisConfig rotaryAxisConfig_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private readonly TiltHeadController tiltHeadController_;
        private readonly MachineAxisConfig wAxisConfig_;
        private readonly INcParameterProvider paramProvider_;
        private readonly IWorkOffsetController workOffsetController_;
        private readonly GeneratedWizardProgramGuard programGuard_;
        /// <summary>
        /// The unit the seven linear text boxes currently hold. It is null until the first
        /// AssignLinearUnits call, so that call converts with a factor of 1.0.
        /// </summary>
        private UnitDetail activeLinearUnit_;
        /// <summary>
        /// The #4799 value last accepted. A result is displayed only when #4799 rises above it.
        /// </summary>
        private double observedResultCounter_;
        /// <summary>
        /// Status pushed in by the program guard through SetProgramStatusText.
        /// ProbeGeometryStatusText shows it only when there is no probe fault and no input error.
        /// </summary>
        private string programStatusText_ = string.Empty;
        private string imagePath_ = "Images/probe_rect_wiz.png";
        private string description_ = DescriptionText;
        private string debugProgramText_ = string.Empty;
        private ProbeCycleTarget selectedProbeTarget_;
        private WorkOffset selectedWorkOffset_;
        private bool hasResult_;
        private string centerText_ = string.Empty;
        private string sizeText_ = string.Empty;

        public ProbeRectangularTubeWizardVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IUnitDetailProvider units, ICommandHandler<CreateNcFileCommand> fileHandler, MachineAxisConfig rotaryAxisConfig, ICommandHandler<LockKeysCommand> keyLocker, TiltHeadController tiltHeadController, MachineAxisConfig wAxisConfig, ProbeOffsetController probeOffsetController, INcParameterProvider paramProvider, ICommandHandler<NcParameterCommand> parameterHandler, IWorkOffsetController workOffsetController, MachineNcProgramWorkspace ncWorkspace, IAutoController autoController)
            : base(schedulerProvider, translator)
        {
            fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));
            units_ = units ?? throw new ArgumentNullException(nameof(units));
            rotaryAxisConfig_ = rotaryAxisConfig ?? throw new ArgumentNullException(nameof(rotaryAxisConfig));
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            paramProvider_ = paramProvider ?? throw new ArgumentNullException(nameof(paramProvider));
            workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            // Either of these may be null. GenerateProgramContent then sets legacyTilt to false
            // and writes no W move.
            tiltHeadController_ = tiltHeadController;
            wAxisConfig_ = wAxisConfig;
            // The guard gets BuildCurrentFingerprint to judge whether the last generated program
            // still matches the inputs, and SetProgramStatusText to report its status back here.
            programGuard_ = new GeneratedWizardProgramGuard(SchedulerProvider, Translator, ncWorkspace, autoController, BuildCurrentFingerprint, SetProgramStatusText);

            Title = Translator.Translate("Probe Rectangular Tube");
            // Width, height, probe diameter and depth reject values below 1e-6, and corner radius
            // allows zero. Rotary offset, stabilizer offset and spacing accept either sign.
            TubeWidthVm = new TitledDoubleTextBoxVm(Translator.Translate("Tube Width"), SchedulerProvider, Translator, 1e-6, double.MaxValue);
            TubeHeightVm = new TitledDoubleTextBoxVm(Translator.Translate("Tube Height"), SchedulerProvider, Translator, 1e-6, double.MaxValue);
            TubeCornerRadiusVm = new TitledDoubleTextBoxVm(Translator.Translate("Corner Radius"), SchedulerProvider, Translator, 0, double.MaxValue);
            FinalRotaryOffsetVm = new TitledDoubleTextBoxVm(Translator.Translate("Rotary Angle Offset"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            // The rotary offset is an angle, so it takes the user's angle unit and format here and
            // is left out of the list AssignLinearUnits converts.
            UnitDetail angleUnit = units_.GetUserUnit(UnitDetailType.Angle);
            ValueFormat angleFormat = units_.GetValueFormat(angleUnit);
            FinalRotaryOffsetVm.SetDisplayUnits(angleUnit.Abbreviation);
            FinalRotaryOffsetVm.SetValueFormat(angleFormat.BaseFormatString, angleFormat.BasePrecision);
            ProbeMaxDiameterVm = new TitledDoubleTextBoxVm(Translator.Translate("Probe Max Diameter"), SchedulerProvider, Translator, 1e-6, double.MaxValue);
            ProbeMaxDiameterVm.SetValue(1.0);
            ProbeMaxDepthVm = new TitledDoubleTextBoxVm(Translator.Translate("Side Probe Depth"), SchedulerProvider, Translator, 1e-6, double.MaxValue);
            ProbeMaxDepthVm.SetValue(0.5);
            ProbeToStabilizerDistanceVm = new TitledDoubleTextBoxVm(Translator.Translate("Stabilizer Offset From Probe"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            // A new wizard probes one location, so the spacing and stabilizer checks in
            // GetInputValidationMessage stay inactive until the count is raised.
            ProbeStationCountVm = new TitledIntTextBoxVm(Translator.Translate("Probe Locations"), SchedulerProvider, Translator, 1, int.MaxValue);
            ProbeStationCountVm.SetValue(1);
            ProbeStationSpacingVm = new TitledDoubleTextBoxVm(Translator.Translate("Location Spacing"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            ProbeStationSpacingVm.SetValue(6.0);
            ProbeTargets = ProbeCycleTarget.BuildTargets(Translator, probeOffsetController);
            SelectedProbeTarget = ProbeCycleTarget.GetDefaultTarget(ProbeTargets);
            // The offsets are copied once, ordered by index, into a list this view model keeps.
            WorkOffsets = workOffsetController_.Offsets.Items.OrderBy(x => x.Index).ToList();
            // The title names Y when the rotary axis index is 3 and X otherwise, through
            // GetHorizontalAxisWord.
            UseExistingOriginVm = new TitledValueVm<bool>()
            {
                Title = Translator.Translate("Use existing " + GetHorizontalAxisWord() + " centerline"),
            };
            UseExistingOriginVm.Value = true;

            // The defaults above are inches; activation converts them to the user's unit.
            AssignLinearUnits(units_.GetUnitByAbbreviation("in"));
            // Fills the insight panel with the setup view (work offset, probe and description)
            // before the view is first activated.
            RefreshSetupInsight();

            this.WhenActivated(disposables =>
            {
                // The unit conversion, the selection of the active work offset and the baseline
                // read of #4799 all run inside the guard's SuppressInvalidation callback.
                programGuard_.SuppressInvalidation(() =>
                {
                    AssignLinearUnits(units_.GetUserUnit(UnitDetailType.Linear));
                    SelectedWorkOffset = WizardHelpers.SelectActiveWorkOffset(WorkOffsets, workOffsetController_);
                    // Records the counter present at activation, so results left by an earlier run
                    // stay hidden until #4799 increases again.
                    observedResultCounter_ = ReadResultParam(4799);
                });

                // Each change of #4799 re-checks for a new result on the dispatcher.
                paramProvider_.NumberedParameters
                    .Watch(4799)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => PopulateResultsIfCurrentRun())
                    .DisposeWith(disposables);

                // Emits one Unit for any input that affects validity or the generated text. The
                // guard, the Generate enabled state and the status refresh below all consume it.
                IObservable<Unit> validationInputs = Observable.Merge(
                    this.WhenAnyValue(x => x.SelectedProbeTarget).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedWorkOffset).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.TubeWidthVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.TubeHeightVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.TubeCornerRadiusVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.FinalRotaryOffsetVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeMaxDiameterVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeMaxDepthVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeToStabilizerDistanceVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeStationCountVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeStationSpacingVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.UseExistingOriginVm.Value).Select(_ => Unit.Default));
                programGuard_.Activate(validationInputs, disposables);
                // Relays the guard's state as this view model's own InputsEnabled and
                // GeneratedProgramIsCurrent notifications, so bindings and canGenerateProgram see
                // changes.
                programGuard_.WhenAnyValue(x => x.InputsEnabled)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(InputsEnabled)))
                    .DisposeWith(disposables);
                programGuard_.WhenAnyValue(x => x.GeneratedProgramIsCurrent)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(GeneratedProgramIsCurrent)))
                    .DisposeWith(disposables);

                // Generate is enabled only when the file handler is enabled, inputs are unlocked,
                // no current program matches the inputs, a work offset is selected and validation
                // passes. StartWith lets the combination emit before any input has changed.
                var canGenerateProgram = fileHandler_.EnabledObs
                    .CombineLatest(
                        this.WhenAnyValue(x => x.InputsEnabled),
                        this.WhenAnyValue(x => x.GeneratedProgramIsCurrent),
                        validationInputs.StartWith(Unit.Default),
                        (enabled, inputsEnabled, generatedCurrent, _) =>
                            enabled && inputsEnabled && !generatedCurrent && SelectedWorkOffset != null && CanGenerateFromInputs())
                    .ObserveOn(SchedulerProvider.Dispatcher);
                GenerateProgram = ReactiveCommand.Create(GenerateProgramContent, canGenerateProgram)
                    .DisposeWith(disposables);

                // As in the round tube wizard, no preview is offered.
                PreviewResult = ReactiveCommand.Create(() => { }, Observable.Return(false))
                    .DisposeWith(disposables);

                // Input changes refresh the status text. The setup panel is rebuilt only while no
                // result is shown, so a displayed result stays until the next generate clears
                // HasResult.
                validationInputs
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ =>
                    {
                        this.RaisePropertyChanged(nameof(ProbeGeometryStatusText));
                        this.RaisePropertyChanged(nameof(HasProbeGeometryStatus));
                        if (!HasResult)
                        {
                            RefreshSetupInsight();
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        public string ImagePath
        {
            get => imagePath_;
            set => this.RaiseAndSetIfChanged(ref imagePath_, value);
        }

        public string Description
        {
            get => description_;
            set => this.RaiseAndSetIfChanged(ref description_, value);
        }

        public WizardInsightVm WizardInsight { get; } = new WizardInsightVm();
        public string GenerateTitle => Translator.Translate("Generate");
        public string GeneratedNgcTitle => Translator.Translate("Generated Program");
        public string PreviewResultTitle => Translator.Translate("Preview Result");
        public bool IsPreviewResultAvailable => false;
        public string WorkOffsetTitle => Translator.Translate("Work Offset");
        public string ProbeTargetTitle => Translator.Translate("Probe");
        public TitledDoubleTextBoxVm TubeWidthVm { get; }
        public TitledDoubleTextBoxVm TubeHeightVm { get; }
        public TitledDoubleTextBoxVm TubeCornerRadiusVm { get; }
        public TitledDoubleTextBoxVm FinalRotaryOffsetVm { get; }
        public TitledDoubleTextBoxVm ProbeMaxDiameterVm { get; }
        public TitledDoubleTextBoxVm ProbeMaxDepthVm { get; }
        public TitledDoubleTextBoxVm ProbeToStabilizerDistanceVm { get; }
        public TitledIntTextBoxVm ProbeStationCountVm { get; }
        public TitledDoubleTextBoxVm ProbeStationSpacingVm { get; }
        public TitledValueVm<bool> UseExistingOriginVm { get; }
        public IReadOnlyList<WorkOffset> WorkOffsets { get; }
        public IReadOnlyList<ProbeCycleTarget> ProbeTargets { get; }
        public ReactiveCommand<Unit, Unit> GenerateProgram { get; private set; }
        public ReactiveCommand<Unit, Unit> PreviewResult { get; private set; }

        public string DebugProgramText
        {
            get => debugProgramText_;
            private set => this.RaiseAndSetIfChanged(ref debugProgramText_, value);
        }

        public ProbeCycleTarget SelectedProbeTarget
        {
            get => selectedProbeTarget_;
            set
            {
                // Computed before RaiseAndSetIfChanged assigns the field, so the dependent
                // notifications fire only when the target really changed.
                bool changed = !Equals(selectedProbeTarget_, value);
                this.RaiseAndSetIfChanged(ref selectedProbeTarget_, value);
                if (changed)
                {
                    this.RaisePropertyChanged(nameof(ShowProbeMaxDiameter));
                    this.RaisePropertyChanged(nameof(ProbeGeometryStatusText));
                    this.RaisePropertyChanged(nameof(HasProbeGeometryStatus));
                }
            }
        }

        public WorkOffset SelectedWorkOffset
        {
            get => selectedWorkOffset_;
            set => this.RaiseAndSetIfChanged(ref selectedWorkOffset_, value);
        }

        /// <summary>
        /// A work probe brings its own diameter, so the field is only for the other probes.
        /// </summary>
        public bool ShowProbeMaxDiameter => SelectedProbeTarget == null || !SelectedProbeTarget.IsWorkProbe;

        /// <summary>
        /// A probe fault comes before input errors, and input errors before the program status.
        /// </summary>
        public string ProbeGeometryStatusText
        {
            get
            {
                string invalidReason = SelectedProbeTarget?.InvalidReason ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(invalidReason))
                {
                    return invalidReason;
                }

                string validationMessage = GetInputValidationMessage();
                return string.IsNullOrWhiteSpace(validationMessage) ? programStatusText_ : validationMessage;
            }
        }

        public bool HasProbeGeometryStatus => !string.IsNullOrWhiteSpace(ProbeGeometryStatusText);
        /// <summary>
        /// These fall back to enabled and not current while the guard field is unassigned.
        /// </summary>
        public bool InputsEnabled => programGuard_?.InputsEnabled ?? true;
        public bool GeneratedProgramIsCurrent => programGuard_?.GeneratedProgramIsCurrent ?? false;

        public bool HasResult
        {
            get => hasResult_;
            private set => this.RaiseAndSetIfChanged(ref hasResult_, value);
        }

        public string CenterText
        {
            get => centerText_;
            private set => this.RaiseAndSetIfChanged(ref centerText_, value);
        }

        public string SizeText
        {
            get => sizeText_;
            private set => this.RaiseAndSetIfChanged(ref sizeText_, value);
        }

        private void AssignLinearUnits(UnitDetail newUnit)
        {
            // The same unit returns early, so a repeated activation does not convert the values a
            // second time.
            if (activeLinearUnit_ == newUnit)
            {
                return;
            }

            ValueFormat valueFormat = units_.GetValueFormat(newUnit);
            // The factor runs from the previous unit to the new one. On the first call it is 1.0,
            // so the inch defaults are only reformatted.
            double conversion = activeLinearUnit_?.GetConversionTo(newUnit) ?? 1.0;
            foreach (TitledDoubleTextBoxVm vm in new[] { TubeWidthVm, TubeHeightVm, TubeCornerRadiusVm, ProbeMaxDiameterVm, ProbeMaxDepthVm, ProbeToStabilizerDistanceVm, ProbeStationSpacingVm })
            {
                WizardHelpers.ConvertToNewFormat(vm, conversion, newUnit.Abbreviation, valueFormat.BaseFormatString, valueFormat.BasePrecision);
            }

            // Stored after conversion so the next call converts from this unit. The fingerprint
            // includes it, so a unit change also changes the fingerprint.
            activeLinearUnit_ = newUnit;
            this.RaisePropertyChanged(nameof(ProbeGeometryStatusText));
            this.RaisePropertyChanged(nameof(HasProbeGeometryStatus));
        }

        private void GenerateProgramContent()
        {
            // Applies the same probe, work offset and input checks as the Generate enabled state,
            // and writes nothing when they fail.
            if (SelectedWorkOffset == null || !CanGenerateFromInputs())
            {
                return;
            }

            // Clearing the status and the result flag puts the insight panel back to the setup
            // view before the new program is written.
            SetProgramStatusText(string.Empty);
            HasResult = false;
            RefreshSetupInsight();

            // The P word: 1 or 2 for the rotary axis (A or B), 3 or 4 when it is inverted.
            int axisIndex = GetRotaryCode();
            // The Q word comes from the offset index: index 1 gives 54, index 7 gives 59.1, and an
            // index outside 1-9 gives 0.
            string workOffsetCode = GetWorkOffsetCode(SelectedWorkOffset?.Index ?? workOffsetController_.GetActiveOffset()?.Index ?? 0);
            int stationCount = ProbeStationCountVm.UserInput.Value;
            // Format strings for the active linear unit and the user's angle unit. Every number
            // written into the program goes through them.
            string linear = units_.GetValueFormat(activeLinearUnit_).BaseFormatString;
            string angular = units_.GetValueFormat(units_.GetUserUnit(UnitDetailType.Angle)).BaseFormatString;
            string unit = activeLinearUnit_.Abbreviation;
            TiltHeadConfig tiltHeadConfig = tiltHeadController_?.TiltHeadConfig;

            var sb = new StringBuilder();
            sb.AppendLine("(Probe Rectangular Tube)");
            WizardHelpers.AppendSingleUseProgramMarker(sb);
            WizardHelpers.AppendWorkProbeDownRequirement(sb, SelectedProbeTarget);
            sb.AppendLine($"(Tube Width {Format(TubeWidthVm, linear)} {unit})");
            sb.AppendLine($"(Tube Height {Format(TubeHeightVm, linear)} {unit})");
            sb.AppendLine($"(Corner Radius {Format(TubeCornerRadiusVm, linear)} {unit})");
            sb.AppendLine($"(Side Probe Depth {Format(ProbeMaxDepthVm, linear)} {unit})");
            sb.AppendLine(FormattableString.Invariant($"(Probe Locations {stationCount})"));
            sb.AppendLine($"(Location Spacing {Format(ProbeStationSpacingVm, linear)} {unit})");
            sb.AppendLine($"(Stabilizer Offset From Probe {Format(ProbeToStabilizerDistanceVm, linear)} {unit})");
            sb.AppendLine($"(Work Offset {SelectedWorkOffset?.Name ?? string.Empty})");
            sb.AppendLine("G17 G80 G90 G40 G54 G94");
            // The tolerance is the same length in both units. It prints as P0.025 in mm (0.0254 at
            // three decimals) and P0.001 in inches.
            sb.AppendLine(FormattableString.Invariant($"G64 P{(unit == "mm" ? 0.0254 : 0.001):F3}"));
            sb.AppendLine(string.Empty);
            // Any unit other than mm selects G20.
            sb.AppendLine(unit == "mm" ? $"G21 (Units: {unit})" : $"G20 (Units: {unit})");
            sb.AppendLine(string.Empty);

            // As in the round tube wizard: on a machine with a real W axis and a tilt head, a torch
            // probe first parks W at the plasma cut position, a work probe parks W at zero.
            bool legacyTilt = tiltHeadConfig != null && wAxisConfig_ != null && !wAxisConfig_.AxisIsFaked;
            bool moveW = legacyTilt && SelectedProbeTarget.UsesWAxis;
            // The W plasma cut position is converted from the tilt head's joint unit into the
            // active linear unit. It is 0 whenever W is not moved.
            double wPosition = moveW
                ? tiltHeadConfig.WPlasmaCutPosition.Value * tiltHeadConfig.Joint1Offset.Value.LinearUnits.GetConversionTo(activeLinearUnit_)
                : 0;
            // The fourth argument is true on a tilt head machine whose probe does not use W. The
            // sixth is true for rotary codes 2 and 4. The label and the formatted W position
            // follow.
            WizardHelpers.AppendProbeStartup(sb, SelectedProbeTarget, moveW, legacyTilt && !SelectedProbeTarget.UsesWAxis,
                UseExistingOriginVm.Value, axisIndex == 2 || axisIndex == 4, "prect_centerline_move",
                WizardHelpers.GetDoubleAsInvariantString(wPosition, linear));
            sb.AppendLine(string.Empty);

            // Calls cycle .1 with these words: X width, Y height, R corner radius, E final rotary
            // offset, P rotary code, D probe diameter, Z side depth, L 1 to keep the existing
            // centreline, Q work offset, and H 1 for a work probe.
            string probeCommand = FormattableString.Invariant(
                $"{SelectedProbeTarget.GetProbeCommand(1)} X{Format(TubeWidthVm, linear)} Y{Format(TubeHeightVm, linear)} R{Format(TubeCornerRadiusVm, linear)} E{Format(FinalRotaryOffsetVm, angular)} P{axisIndex} D{WizardHelpers.GetDoubleAsInvariantString(GetProbeDiameterForProgram(), linear)} Z{Format(ProbeMaxDepthVm, linear)} L{(UseExistingOriginVm.Value ? 1 : 0)} Q{workOffsetCode} H{(SelectedProbeTarget.IsWorkProbe ? 1 : 0)}");
            AppendStationLoop(sb, axisIndex, probeCommand, stationCount, Format(ProbeStationSpacingVm, linear), Format(ProbeToStabilizerDistanceVm, linear));
            // The commit reports the station routine id, the loop's last return code and 25 + 9n
            // values, the count PopulateResultsIfCurrentRun checks. For three locations that is
            // 52.
            WizardResultScratch.AppendCommit(sb, WizardResultScratch.ProbeRectangularTubeStationRoutineId, "#<station_retcode>", GetPayloadValueCount(stationCount));
            // Only probes with a disable M-code get their disable command before M2.
            if (SelectedProbeTarget.DisableMCode > 0)
            {
                sb.AppendLine(SelectedProbeTarget.DisableProbeCommand);
            }
            sb.AppendLine("M2");

            string programText = sb.ToString();
            DebugProgramText = programText;
            // MarkGenerated travels with the file command as its callback, letting the guard tie
            // this program text to the current fingerprint.
            fileHandler_.Execute(new CreateNcFileCommand(programText, null, null, programGuard_.MarkGenerated));
        }

        /// <summary>
        /// Runs the cycle at each location, keeps the first location's snapshot, copies the
        /// location's H and Z deviations (#4708-#4715) into its row, and turns the tube a quarter
        /// turn and steps along it between locations. The header and snapshot are written last,
        /// over the values the loop read.
        /// </summary>
        private static void AppendStationLoop(StringBuilder sb, int axisIndex, string probeCommand, int stationCount, string stationSpacing, string stabilizerOffset)
        {
            // The count and spacing are stored as named parameters, so the loop test, the row
            // positions and the header all use the same values.
            sb.AppendLine(FormattableString.Invariant($"#<station_count>={stationCount}"));
            sb.AppendLine($"#<station_spacing>={stationSpacing}");
            sb.AppendLine("#<station_index>=0");
            sb.AppendLine("#<station_retcode>=0");
            sb.AppendLine("O<prect_station_loop> do");
            // The do-while form runs the cycle at least once, which matches the minimum of one
            // location.
            sb.AppendLine(probeCommand);
            // #<_value> holds the cycle's return code. Each location overwrites it, so the commit
            // receives the last location's code.
            sb.AppendLine("#<station_retcode>=#<_value>");
            // The first location's 17 outputs, #4705-#4721, are saved into named parameters. Later
            // cycles rewrite those addresses, and the header writes over #4705-#4708.
            sb.AppendLine("    O<prect_save_first_station> if [#<station_index> EQ 0]");
            for (int i = 0; i < SnapshotValueCount; i++)
            {
                sb.AppendLine(FormattableString.Invariant($"        #<prect_first_{i}>=#[{4705 + i}]"));
            }
            sb.AppendLine("    O<prect_save_first_station> endif");
            // For example, location 2 with spacing 6 gives a row at 4730 + 18 = #4748, whose first
            // value is 12.
            sb.AppendLine(FormattableString.Invariant($"    #<prect_rowaddr>=[{RowStartAddress} + [#<station_index> * {RowValueCount}]]"));
            sb.AppendLine("    #[#<prect_rowaddr>]=[#<station_index> * #<station_spacing>]");
            for (int i = 1; i < RowValueCount; i++)
            {
                // For i from 1 to 8 this reads #4708-#4715, the four H deviations and then the
                // four Z deviations of the cycle just run.
                sb.AppendLine(FormattableString.Invariant($"    #[#<prect_rowaddr> + {i}]=#[{4705 + 2 + i}]"));
            }
            sb.AppendLine("    #<station_index>=[#<station_index> + 1]");
            // No retract, turn or step follows the last location.
            sb.AppendLine("    O<prect_step_station> if [#<station_index> LT #<station_count>]");
            // Retracts to machine Z0, turns the tube a quarter turn through O<rot_tube>, steps
            // along the tube axis by the spacing in incremental mode, then restores absolute mode.
            sb.AppendLine("        G90 G53 G00 Z0");
            sb.AppendLine(FormattableString.Invariant($"        O<rot_tube> call [{axisIndex}] [90.0]"));
            sb.AppendLine($"        G91 G00 {GetTubeAxisWord(axisIndex)}#<station_spacing>");
            sb.AppendLine("        G90");
            sb.AppendLine("    O<prect_step_station> endif");
            sb.AppendLine("O<prect_station_loop> while [#<station_index> LT #<station_count>]");
            // One more quarter turn after the loop gives n quarter turns for n locations, for
            // example a full turn for four. A single location gets none.
            if (stationCount > 1)
            {
                sb.AppendLine("G90 G53 G00 Z0");
                sb.AppendLine(FormattableString.Invariant($"O<rot_tube> call [{axisIndex}] [90.0]"));
            }
            // The header overwrites the first cycle's slots at #4705-#4708. #4708 receives the
            // saved centreline flag, snapshot index 16.
            sb.AppendLine("#4705=#<station_count>");
            sb.AppendLine($"#4706={stabilizerOffset}");
            sb.AppendLine("#4707=#<station_spacing>");
            sb.AppendLine(FormattableString.Invariant($"#4708=#<prect_first_{SnapshotValueCount - 1}>"));
            // The snapshot lands at #4709-#4725, which is where PopulateResultsIfCurrentRun reads
            // it.
            for (int i = 0; i < SnapshotValueCount; i++)
            {
                sb.AppendLine(FormattableString.Invariant($"#{4705 + HeaderValueCount + i}=#<prect_first_{i}>"));
            }
        }

        private void PopulateResultsIfCurrentRun()
        {
            // An absent parameter reads as 0, and the baseline read the same way, so a counter
            // that was never set cannot pass.
            double counter = ReadResultParam(4799);
            if (counter <= observedResultCounter_)
            {
                return;
            }
            observedResultCounter_ = counter;

            // Drops results written under another protocol version or by another wizard's routine.
            if ((int)Math.Round(ReadResultParam(WizardResultScratch.VersionParam)) != WizardResultScratch.ProtocolVersion ||
                (int)Math.Round(ReadResultParam(WizardResultScratch.RoutineIdParam)) != WizardResultScratch.ProbeRectangularTubeStationRoutineId)
            {
                return;
            }

            // Rejects counts outside 1-7, and any payload shorter than 25 + 9n values.
            int stationCount = (int)Math.Round(ReadResultParam(4705));
            if (stationCount < 1 || stationCount > MaxStationCount ||
                (int)Math.Round(ReadResultParam(WizardResultScratch.ValueCountParam)) < GetPayloadValueCount(stationCount))
            {
                return;
            }

            string unit = units_.GetUserUnit(UnitDetailType.Linear).Abbreviation;
            // The snapshot base is #4709. H centre, Z centre and width sit at +0 to +2, H
            // deviations at +3 to +6, Z deviations at +7 to +10, height at +15 and the centreline
            // flag at +16. The side spans at +11 to +14 are not read.
            int snapshot = 4705 + HeaderValueCount;
            double hCenter = ReadResultParam(snapshot);
            double zCenter = ReadResultParam(snapshot + 1);
            double width = ReadResultParam(snapshot + 2);
            double[] horizontal = Enumerable.Range(3, 4).Select(i => ReadResultParam(snapshot + i)).ToArray();
            double[] vertical = Enumerable.Range(7, 4).Select(i => ReadResultParam(snapshot + i)).ToArray();
            double height = ReadResultParam(snapshot + 15);
            // The stored flag is 1 or 0, and the 0.5 threshold turns it into a bool.
            bool centerlineUpdated = ReadResultParam(snapshot + 16) > 0.5;

            var stations = new List<TubeProbeStationResult>(stationCount);
            for (int row = 0; row < stationCount; row++)
            {
                int address = RowStartAddress + row * RowValueCount;
                // Each location's own deviations give a move hint. The station result keeps the
                // location's distance from the row's first value, the negated moves and the
                // residual.
                var hint = RotaryAlignmentHint.FromCenterDeviations(GetHorizontalAxisWord(),
                    Enumerable.Range(1, 4).Select(i => ReadResultParam(address + i)).ToArray(),
                    Enumerable.Range(5, 4).Select(i => ReadResultParam(address + i)).ToArray(),
                    GetReviewTolerance());
                stations.Add(new TubeProbeStationResult(row, ReadResultParam(address), -hint.HorizontalMove, -hint.ZMove, hint.Residual));
            }
            // Combines all locations with the stabilizer offset read back from #4706.
            // HasStabilizerEstimate tells whether a plate move could be derived.
            var alignment = TubeProbeStationAlignment.FromStations(stations, ReadResultParam(4706));
            // The hint from the first location's deviations supplies the move arrow on the plot.
            var centerHint = RotaryAlignmentHint.FromCenterDeviations(GetHorizontalAxisWord(), horizontal, vertical, GetReviewTolerance());

            HasResult = true;
            // The flag chooses between reporting the centre as assigned and reporting it as
            // measured while the existing H was kept.
            CenterText = centerlineUpdated
                ? FormattableString.Invariant($"Assigned H {hCenter:0.0000}   Z {zCenter:0.0000} {unit}")
                : FormattableString.Invariant($"Existing H used; measured H {hCenter:0.0000}   Z {zCenter:0.0000} {unit}");
            SizeText = FormattableString.Invariant($"Measured {width:0.0000} x {height:0.0000} {unit}");

            var metrics = new List<WizardInsightMetricVm>
            {
                new WizardInsightMetricVm(Translator.Translate("Center Correction"), CenterText),
                new WizardInsightMetricVm(Translator.Translate("Tube Size"), SizeText),
                new WizardInsightMetricVm(Translator.Translate("Max H Deviation"), FormattableString.Invariant($"{horizontal.Max(Math.Abs):0.0000} {unit}")),
                new WizardInsightMetricVm(Translator.Translate("Max Z Deviation"), FormattableString.Invariant($"{vertical.Max(Math.Abs):0.0000} {unit}")),
            };
            // When available, the stabilizer move is inserted first. The format forces a sign, as
            // in +0.0120 or -0.0030, and prints zero without one.
            if (alignment.HasStabilizerEstimate)
            {
                metrics.Insert(0, new WizardInsightMetricVm(Translator.Translate("Move Stabilizer Plate Now"),
                    FormattableString.Invariant($"{GetHorizontalAxisWord()} {alignment.HorizontalMove:+0.0000;-0.0000;0.0000}, Z {alignment.ZMove:+0.0000;-0.0000;0.0000} {unit}")));
            }
            // Plot points pair H and Z deviations by angle index, in the order 0, 90, 180, 270.
            string[] labels = { "0", "90", "180", "270" };
            WizardInsight.SetContent(
                Title,
                Translator.Translate("Results"),
                string.Empty,
                metrics,
                Enumerable.Empty<WizardInsightMetricVm>(),
                Enumerable.Empty<string>(),
                new WizardInsightPlotVm(WizardInsightPlotKind.Rectangular, TubeWidthVm.UserInput.Value, TubeHeightVm.UserInput.Value,
                    GetHorizontalAxisWord(), unit, labels.Select((label, i) => new WizardInsightPlotPointVm(label, horizontal[i], vertical[i])),
                    centerHint.HasMoveHint, centerHint.HorizontalMove, centerHint.ZMove),
                TubeProbeStationAlignment.BuildLocationRows(stations, GetHorizontalAxisWord(), unit));
        }

        private void RefreshSetupInsight()
        {
            // The setup view: its header says whether the generated program is current, and its
            // body shows the status text or, when none, the description.
            var metrics = new List<WizardInsightMetricVm>
            {
                new WizardInsightMetricVm(Translator.Translate("Work Offset"), SelectedWorkOffset?.Name ?? string.Empty),
                new WizardInsightMetricVm(Translator.Translate("Probe"), SelectedProbeTarget?.DisplayName ?? string.Empty),
            };
            WizardInsight.SetContent(
                Title,
                GeneratedProgramIsCurrent ? Translator.Translate("Generated program is current") : Translator.Translate("Setup"),
                HasProbeGeometryStatus ? ProbeGeometryStatusText : Description,
                metrics,
                Enumerable.Empty<WizardInsightMetricVm>(),
                Enumerable.Empty<string>());
        }

        private bool CanGenerateFromInputs()
        {
            // Requires a selected probe target that reports itself valid, in addition to an empty
            // validation message.
            return SelectedProbeTarget != null && SelectedProbeTarget.IsValid && string.IsNullOrEmpty(GetInputValidationMessage());
        }

        private string GetInputValidationMessage()
        {
            double width = TubeWidthVm.UserInput.Value;
            double height = TubeHeightVm.UserInput.Value;
            int stationCount = ProbeStationCountVm.UserInput.Value;
            // The checks run in this order and return the first failure. For example, a 2 x 1 tube
            // needs a corner radius below 0.5 and a side depth below 1.
            if (width <= 0 || height <= 0)
            {
                return Translator.Translate("Tube width and height must be greater than zero.");
            }
            if (TubeCornerRadiusVm.UserInput.Value < 0 || TubeCornerRadiusVm.UserInput.Value >= Math.Min(width, height) * 0.5)
            {
                return Translator.Translate("Corner radius must be less than half the smaller tube side.");
            }
            if (ProbeMaxDepthVm.UserInput.Value <= 0)
            {
                return Translator.Translate("Side probe depth must be greater than zero.");
            }
            if (ProbeMaxDepthVm.UserInput.Value >= Math.Min(width, height))
            {
                return Translator.Translate("Side probe depth must be less than the smaller tube side.");
            }
            // The diameter is checked only for probes that are not work probes, the same case in
            // which ShowProbeMaxDiameter shows the field.
            if (SelectedProbeTarget != null && !SelectedProbeTarget.IsWorkProbe && ProbeMaxDiameterVm.UserInput.Value <= 0)
            {
                return Translator.Translate("Probe max diameter must be greater than zero.");
            }
            if (stationCount < 1 || stationCount > MaxStationCount)
            {
                return FormattableString.Invariant($"Probe locations must be between 1 and {MaxStationCount}.");
            }
            // Only exact zeros fail here. A negative spacing or stabilizer offset is accepted.
            if (stationCount > 1 && (ProbeStationSpacingVm.UserInput.Value == 0 || ProbeToStabilizerDistanceVm.UserInput.Value == 0))
            {
                return Translator.Translate("Location spacing and stabilizer offset are required for multiple probe locations.");
            }
            return string.Empty;
        }

        private void SetProgramStatusText(string text)
        {
            // Null is stored as empty so the status tests treat it as no status.
            programStatusText_ = text ?? string.Empty;
            this.RaisePropertyChanged(nameof(ProbeGeometryStatusText));
            this.RaisePropertyChanged(nameof(HasProbeGeometryStatus));
            if (!HasResult)
            {
                RefreshSetupInsight();
            }
        }

        private string BuildCurrentFingerprint()
        {
            // Joins every input that shapes the program with '|'. Doubles use round-trip R format,
            // so any change of value yields a different string.
            return FormattableString.Invariant($"{activeLinearUnit_?.Abbreviation}|{SelectedProbeTarget?.AttachmentNumber}|{SelectedProbeTarget?.ToolNumber}|{SelectedProbeTarget?.GcodeFamily}|{SelectedWorkOffset?.Index}|{TubeWidthVm.UserInput.Value:R}|{TubeHeightVm.UserInput.Value:R}|{TubeCornerRadiusVm.UserInput.Value:R}|{FinalRotaryOffsetVm.UserInput.Value:R}|{ProbeMaxDiameterVm.UserInput.Value:R}|{ProbeMaxDepthVm.UserInput.Value:R}|{ProbeToStabilizerDistanceVm.UserInput.Value:R}|{ProbeStationCountVm.UserInput.Value}|{ProbeStationSpacingVm.UserInput.Value:R}|{UseExistingOriginVm.Value}");
        }

        private double GetProbeDiameterForProgram()
        {
            // A non-work probe uses the typed diameter. A work probe's own diameter is converted
            // into the active linear unit, with factor 1.0 when it has no unit.
            if (SelectedProbeTarget == null || !SelectedProbeTarget.IsWorkProbe)
            {
                return ProbeMaxDiameterVm.UserInput.Value;
            }

            return SelectedProbeTarget.ProbeDiameter * (SelectedProbeTarget.ProbeDiameterUnit?.GetConversionTo(activeLinearUnit_) ?? 1.0);
        }

        private int GetRotaryCode()
        {
            // Index 3 gives 1 and any other index gives 2. Inversion adds 2, so an inverted axis
            // with index 3 gives 3.
            int code = rotaryAxisConfig_.Index.Value == 3 ? 1 : 2;
            return rotaryAxisConfig_.InvertedAxis.Value ? code + 2 : code;
        }

        /// <summary>
        /// The null-conditional makes a missing config give X.
        /// </summary>
        private string GetHorizontalAxisWord() => rotaryAxisConfig_?.Index.Value == 3 ? "Y" : "X";

        /// <summary>
        /// Codes 1 and 3 step along X, and codes 2 and 4 along Y. This is always the opposite of
        /// GetHorizontalAxisWord for the same axis.
        /// </summary>
        private static string GetTubeAxisWord(int axisIndex) => axisIndex == 1 || axisIndex == 3 ? "X" : "Y";

        /// <summary>
        /// 0.25 mm and 0.01 in are close in size, since 0.01 in is 0.254 mm. Any unit other than mm
        /// takes 0.01.
        /// </summary>
        private double GetReviewTolerance() => activeLinearUnit_?.Abbreviation == "mm" ? 0.25 : 0.01;

        /// <summary>
        /// One location gives 34 values. Seven give 88, ending at #4792.
        /// </summary>
        private static int GetPayloadValueCount(int stationCount) => RowStartOffset + stationCount * RowValueCount;

        private static string Format(TitledDoubleTextBoxVm vm, string format) => WizardHelpers.GetDoubleAsInvariantString(vm.UserInput.Value, format);

        private double ReadResultParam(int address)
        {
            // Lookup returns an optional, and an absent parameter reads as 0.
            var parameter = paramProvider_.NumberedParameters.Lookup(address);
            return parameter.HasValue ? parameter.Value.Value : 0;
        }

        private static string GetWorkOffsetCode(int index)
        {
            return index >= 1 && index <= 9
                ? new[] { "54", "55", "56", "57", "58", "59", "59.1", "59.2", "59.3" }[index - 1]
                : "0";
        }

        /// <summary>
        /// Executes LockKeysCommand with this view model as owner, true to lock and false to
        /// unlock.
        /// </summary>
        public void LockKeys() => keyLocker_.Execute(new LockKeysCommand(this, true));

        public void UnlockKeys() => keyLocker_.Execute(new LockKeysCommand(this, false));
    }
}
