/*
 * Builds a single-axis work-probe G-code program from the user's choices, hands it to a
 * file-creation command, and then keeps track of whether the loaded program still matches the
 * inputs. On activation it subscribes to the input properties, the auto controller's run state,
 * the workspace's active document and numbered parameter 4799. RunProbe calls GenerateProgram,
 * which validates the inputs, builds the text and passes MarkGenerated as the command's callback
 * so the input fingerprint and program path are recorded. Later input edits or a different active
 * document clear that generated state, and a rise in parameter 4799 after a run fills in the
 * result text from the selected work offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using DynamicData;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards;

public class SingleProbeWizardVm : VmBase, IGeneratedProgramWizardVm {
    public const string DescriptionText =
        "Jog the deployed work probe to the starting position.\r\n" +
        "Choose one axis, enter a signed search distance, and run the probe cycle.";

    private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
    private readonly IUnitDetailProvider units_;
    private readonly ICommandHandler<LockKeysCommand> keyLocker_;
    private readonly IWorkOffsetController workOffsetController_;
    private readonly INcParameterProvider paramProvider_;
    private readonly MachineNcProgramWorkspace ncWorkspace_;
    private readonly IAutoController autoController_;
    /// <summary>
    /// When true, a Z-axis probe line gets an extra " L1" word in GenerateProgramContent.
    /// </summary>
    private readonly bool machineSupportsWAxis_;
    /// <summary>
    /// Null only until the constructor's first AssignLinearUnits call; it is the source unit for
    /// later conversions and sets the units written into the program and the fingerprint.
    /// </summary>
    private UnitDetail? activeLinearUnit_;
    /// <summary>
    /// Last value of parameter 4799 that has been seen; results are shown only when the parameter
    /// rises above it, so a value left by an earlier run at activation is ignored.
    /// </summary>
    private double observedResultCounter_;
    private string? lastGeneratedFingerprint_;
    /// <summary>
    /// Path reported to MarkGenerated; ReconcileActiveProgram compares it with the active
    /// document's main file.
    /// </summary>
    private string? expectedProgramPath_;
    /// <summary>
    /// True from MarkGenerated until a non-null active document appears, so a brief null document
    /// before loading does not discard the generated state.
    /// </summary>
    private bool awaitingExpectedProgram_;
    /// <summary>
    /// Set while activation assigns units and the work offset, so those assignments cannot
    /// invalidate a program generated earlier.
    /// </summary>
    private bool suspendGeneratedProgramInvalidation_;

    private string description_ = DescriptionText;
    public string Description { get => description_; set => this.RaiseAndSetIfChanged(ref description_, value); }
    public string RunTitle => Translator.Translate("Generate");
    public string ProbeTargetTitle => Translator.Translate("Probe");
    public string WorkOffsetTitle => Translator.Translate("Work Offset");
    public string GeneratedNgcTitle => Translator.Translate("Generated Program");
    public string ResultsTitle => Translator.Translate("Results");
    public string ProbeResultTitle => Translator.Translate("Probe Result");

    public IReadOnlyList<ProbeCycleTarget> ProbeTargets { get; }
    public IReadOnlyList<WorkOffset> WorkOffsets { get; }
    public IReadOnlyList<SingleProbeAxisChoice> AxisChoices { get; }
    public TitledDoubleTextBoxVm SearchDistanceVm { get; }
    public TitledDoubleTextBoxVm ClearanceVm { get; }

    private string debugProgramText_ = string.Empty;
    public string DebugProgramText { get => debugProgramText_; private set => this.RaiseAndSetIfChanged(ref debugProgramText_, value); }

    private ProbeCycleTarget? selectedProbeTarget_;
    public ProbeCycleTarget? SelectedProbeTarget { get => selectedProbeTarget_; set => this.RaiseAndSetIfChanged(ref selectedProbeTarget_, value); }

    private WorkOffset? selectedWorkOffset_;
    public WorkOffset? SelectedWorkOffset { get => selectedWorkOffset_; set => this.RaiseAndSetIfChanged(ref selectedWorkOffset_, value); }

    private SingleProbeAxisChoice? selectedAxis_;
    public SingleProbeAxisChoice? SelectedAxis { get => selectedAxis_; set => this.RaiseAndSetIfChanged(ref selectedAxis_, value); }
    /// <summary>
    /// Marks that RunStatusText holds a validation message, so clearing a resolved validation error
    /// does not also erase messages such as "Generate required.".
    /// </summary>
    private bool inputValidationStatusActive_;

    private string runStatusText_ = string.Empty;
    public string RunStatusText { get => runStatusText_; private set => this.RaiseAndSetIfChanged(ref runStatusText_, value); }
    public bool HasRunStatus => !string.IsNullOrWhiteSpace(RunStatusText);

    private bool inputsEnabled_ = true;
    public bool InputsEnabled { get => inputsEnabled_; private set => this.RaiseAndSetIfChanged(ref inputsEnabled_, value); }

    private bool generatedProgramIsCurrent_;
    public bool GeneratedProgramIsCurrent {
        get => generatedProgramIsCurrent_;
        private set => this.RaiseAndSetIfChanged(ref generatedProgramIsCurrent_, value);
    }

    private bool hasResult_;
    public bool HasResult { get => hasResult_; private set => this.RaiseAndSetIfChanged(ref hasResult_, value); }

    private string probeResultText_ = string.Empty;
    public string ProbeResultText { get => probeResultText_; private set => this.RaiseAndSetIfChanged(ref probeResultText_, value); }

    /// <summary>
    /// Assigned on each activation; stays null until the view first activates.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RunProbe { get; private set; } = null!;

    public SingleProbeWizardVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator,
        IUnitDetailProvider units, ICommandHandler<CreateNcFileCommand> fileHandler,
        ICommandHandler<LockKeysCommand> keyLocker, ProbeOffsetController probeOffsetController,
        IWorkOffsetController workOffsetController, MachineNcProgramWorkspace ncWorkspace,
        IAutoController autoController, INcParameterProvider paramProvider, bool machineSupportsWAxis)
        : base(schedulerProvider, translator) {
        units_ = units ?? throw new ArgumentNullException(nameof(units));
        fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));
        keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
        workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
        ncWorkspace_ = ncWorkspace ?? throw new ArgumentNullException(nameof(ncWorkspace));
        autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
        paramProvider_ = paramProvider ?? throw new ArgumentNullException(nameof(paramProvider));
        machineSupportsWAxis_ = machineSupportsWAxis;

        Title = Translator.Translate("Single Probe");
        // Any sign is accepted because the sign of the search distance sets the probing direction;
        // the default of -1.0 is read in the initial inch units.
        SearchDistanceVm = new TitledDoubleTextBoxVm(
            Translator.Translate("Search Distance"), SchedulerProvider, Translator,
            double.MinValue, double.MaxValue);
        SearchDistanceVm.SetValue(-1.0);
        // The lower bound of zero matches the rule enforced by InputsAreValid and
        // GetInputValidationMessage.
        ClearanceVm = new TitledDoubleTextBoxVm(
            Translator.Translate("Clearance"), SchedulerProvider, Translator,
            0.0, double.MaxValue);
        ClearanceVm.SetValue(0.10);

        ProbeTargets = ProbeCycleTarget.BuildTargets(Translator, probeOffsetController)
            .Where(x => x.IsWorkProbe).ToList();
        SelectedProbeTarget = ProbeCycleTarget.GetDefaultTarget(ProbeTargets);
        WorkOffsets = workOffsetController_.Offsets.Items.OrderBy(x => x.Index).ToList();
        AxisChoices = new List<SingleProbeAxisChoice> {
            new("X", "X", "x"),
            new("Y", "Y", "y"),
            new("Z", "Z", "z")
        };
        // Prefers Z and falls back to the first choice if no Z entry exists.
        SelectedAxis = AxisChoices.FirstOrDefault(x => x.AxisWord == "Z") ?? AxisChoices.FirstOrDefault();
        // Starting in inches makes activeLinearUnit_ non-null and gives the default values a unit;
        // activation then converts them to the user's linear unit, so -1.0 in becomes the matching
        // value in the user unit.
        AssignLinearUnits(units_.GetUnitByAbbreviation("in"));

        this.WhenActivated((CompositeDisposable disposables) => {
            suspendGeneratedProgramInvalidation_ = true;
            AssignLinearUnits(units_.GetUserUnit(UnitDetailType.Linear));
            SelectedWorkOffset = WizardHelpers.SelectActiveWorkOffset(WorkOffsets, workOffsetController_);
            // Takes the current counter as the baseline so only increments after activation count
            // as new results.
            observedResultCounter_ = ReadResultParam(4799);
            suspendGeneratedProgramInvalidation_ = false;

            paramProvider_.NumberedParameters.Watch(4799)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ => PopulateResultsIfCurrentRun())
                .DisposeWith(disposables);

            // StartWith pushes the current run state at once, so InputsEnabled is correct before
            // any transition arrives.
            autoController_.ProgramRunStateObs.StartWith(autoController_.ProgramRunState)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(OnProgramRunStateChanged)
                .DisposeWith(disposables);

            ncWorkspace_.WhenAnyValue(x => x.ActiveDocument)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ => ReconcileActiveProgram())
                .DisposeWith(disposables);

            // Merges the five program inputs into one change signal, used both for invalidation
            // and for validation status.
            var programSettings = Observable.Merge(
                this.WhenAnyValue(x => x.SelectedProbeTarget).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.SelectedWorkOffset).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.SelectedAxis).Select(_ => Unit.Default),
                SearchDistanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                ClearanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default));

            // Skip(1) drops the first emission; the other initial values from the merge hit the
            // early returns in InvalidateGeneratedProgramIfNeeded because nothing is generated or
            // the fingerprint is unchanged.
            programSettings.Skip(1)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ => InvalidateGeneratedProgramIfNeeded())
                .DisposeWith(disposables);

            // The command stays disabled while the generated program is current, so generating
            // again needs an input change or a different active program first.
            var canRunProbe = fileHandler_.EnabledObs.CombineLatest(
                    this.WhenAnyValue(x => x.SelectedProbeTarget),
                    this.WhenAnyValue(x => x.SelectedWorkOffset),
                    this.WhenAnyValue(x => x.SelectedAxis),
                    this.WhenAnyValue(x => x.InputsEnabled),
                    this.WhenAnyValue(x => x.GeneratedProgramIsCurrent),
                    SearchDistanceVm.UserInput.WhenAnyValue(x => x.Value),
                    ClearanceVm.UserInput.WhenAnyValue(x => x.Value),
                (enabled, target, offset, axis, inputsEnabled, generatedCurrent, search, clearance)
                    => enabled && inputsEnabled && !generatedCurrent
                        && target != null && target.IsValid && offset != null && axis != null
                        && InputsAreValid(search, clearance))
                .ObserveOn(SchedulerProvider.Dispatcher);
            RunProbe = ReactiveCommand.Create(GenerateProgram, canRunProbe).DisposeWith(disposables);

            this.WhenAnyValue(x => x.RunStatusText).ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(HasRunStatus))).DisposeWith(disposables);

            // Unlike the invalidation stream, this subscription keeps the initial emissions.
            programSettings.ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ => UpdateInputValidationStatus()).DisposeWith(disposables);
            UpdateInputValidationStatus();
        });
    }

    /// <summary>
    /// Invalidation is skipped while inputs are disabled, so returning to enabled re-checks for
    /// edits made during a run.
    /// </summary>
    private void SetInputsEnabled(bool enabled) {
        InputsEnabled = enabled;
        if (enabled) InvalidateGeneratedProgramIfNeeded();
    }

    /// <summary>
    /// Converts the current search and clearance values into the new unit before switching the
    /// display; with no previous unit the factor is 1.0 and the values are kept as they are.
    /// </summary>
    private void AssignLinearUnits(UnitDetail newUnit) {
        if (activeLinearUnit_ == newUnit) return;

        var newFormat = units_.GetValueFormat(newUnit);
        double conv = activeLinearUnit_?.GetConversionTo(newUnit) ?? 1.0;

        double search = SearchDistanceVm.UserInput.Value;
        SearchDistanceVm.SetDisplayUnits(newUnit.Abbreviation);
        SearchDistanceVm.SetValueFormat(newFormat.BaseFormatString, newFormat.BasePrecision);
        SearchDistanceVm.SetValue(search * conv);

        double clearance = ClearanceVm.UserInput.Value;
        ClearanceVm.SetDisplayUnits(newUnit.Abbreviation);
        ClearanceVm.SetValueFormat(newFormat.BaseFormatString, newFormat.BasePrecision);
        ClearanceVm.SetValue(clearance * conv);

        // Stored last because the conversion factor above is taken from the previous unit.
        activeLinearUnit_ = newUnit;
    }

    /// <summary>
    /// Clears the old status and result, stops with a message if validation fails, otherwise
    /// records the program text for display and creates the file with MarkGenerated as the
    /// callback.
    /// </summary>
    private void GenerateProgram() {
        RunStatusText = string.Empty;
        HasResult = false;

        string validationMessage = GetInputValidationMessage();
        if (!string.IsNullOrWhiteSpace(validationMessage)) {
            inputValidationStatusActive_ = true;
            RunStatusText = validationMessage;
            return;
        }

        string content = GenerateProgramContent();
        DebugProgramText = content;
        fileHandler_.Execute(new CreateNcFileCommand(content, "singleprobe",
            (IProgress<NcLoadProgress>?)null, MarkGenerated));
    }

    /// <summary>
    /// Only the clearance is checked; any search distance, including zero, passes.
    /// </summary>
    private static bool InputsAreValid(double searchDistance, double clearance)
        => clearance >= 0.0;

    private string GetInputValidationMessage() {
        if (ClearanceVm.UserInput.Value < 0.0) {
            return Translator.Translate("Clearance must be zero or greater.");
        }

        return string.Empty;
    }

    /// <summary>
    /// Shows a validation message while one applies; once it is resolved, clears the status only if
    /// this method set it.
    /// </summary>
    private void UpdateInputValidationStatus() {
        string validationMessage = GetInputValidationMessage();
        if (!string.IsNullOrWhiteSpace(validationMessage)) {
            inputValidationStatusActive_ = true;
            RunStatusText = validationMessage;
        } else if (inputValidationStatusActive_) {
            inputValidationStatusActive_ = false;
            RunStatusText = string.Empty;
        }
    }
    /// <summary>
    /// Acts only when not suspended, inputs are enabled and a generated program is current; an
    /// ordinal fingerprint match means the edits cancelled out, so nothing is cleared.
    /// </summary>
    private void InvalidateGeneratedProgramIfNeeded() {
        if (suspendGeneratedProgramInvalidation_ || !InputsEnabled || !GeneratedProgramIsCurrent) return;
        if (string.Equals(lastGeneratedFingerprint_, BuildCurrentFingerprint(), StringComparison.Ordinal)) return;
        ClearGenerated();
        RunStatusText = Translator.Translate("Generate required.");
        // Unloading goes through the guard, which decides from the workspace whether the active
        // program is a single-use wizard program.
        GeneratedWizardProgramGuard.UnloadActiveProgramIfSingleUseWizard(ncWorkspace_);
    }

    /// <summary>
    /// Records the fingerprint at file-creation time; a null path is stored as empty, which then
    /// fails to match any loaded path that the guard treats as different.
    /// </summary>
    private void MarkGenerated(string programPath) {
        lastGeneratedFingerprint_ = BuildCurrentFingerprint();
        expectedProgramPath_ = programPath ?? string.Empty;
        awaitingExpectedProgram_ = true;
        GeneratedProgramIsCurrent = true;
    }

    /// <summary>
    /// A null document is tolerated only while the new file is still expected; any loaded program
    /// whose path differs from the expected one clears the generated state.
    /// </summary>
    private void ReconcileActiveProgram() {
        if (!GeneratedProgramIsCurrent) return;
        var program = ncWorkspace_.ActiveDocument;
        if (program == null) {
            if (awaitingExpectedProgram_) return;
            ClearGeneratedForProgramChange();
            return;
        }
        awaitingExpectedProgram_ = false;

        string? loadedPath = program.InterpMainFile?.File?.FileName;
        if (GeneratedWizardProgramGuard.ProgramPathsEqual(expectedProgramPath_, loadedPath)) return;
        ClearGeneratedForProgramChange();
    }

    private void ClearGeneratedForProgramChange() {
        ClearGenerated();
        RunStatusText = Translator.Translate("Generate required.");
    }

    private void ClearGenerated() {
        expectedProgramPath_ = string.Empty;
        awaitingExpectedProgram_ = false;
        GeneratedProgramIsCurrent = false;
    }

    /// <summary>
    /// Uses round-trip formatting so even tiny value changes alter the fingerprint, and includes
    /// the unit so a unit switch counts as a change even when the physical distance is the same.
    /// </summary>
    private string BuildCurrentFingerprint() => FormattableString.Invariant(
        $"{activeLinearUnit_?.Abbreviation}|{SelectedProbeTarget?.AttachmentNumber}|{SelectedProbeTarget?.ToolNumber}|{SelectedProbeTarget?.GcodeFamily}|{SelectedWorkOffset?.Index}|{SelectedAxis?.AxisWord}|{SearchDistanceVm.UserInput.Value:R}|{ClearanceVm.UserInput.Value:R}");

    /// <summary>
    /// Runs on every change of parameter 4799 but acts only when the counter has increased,
    /// parameter 4700 rounds to 1 and 4701 rounds to 4; the shown value is read back from the
    /// selected work offset, not from the probe parameters.
    /// </summary>
    private void PopulateResultsIfCurrentRun() {
        double counter = ReadResultParam(4799);
        if (counter <= observedResultCounter_) return;
        observedResultCounter_ = counter;

        if ((int)Math.Round(ReadResultParam(4700)) != 1) return;
        if ((int)Math.Round(ReadResultParam(4701)) != 4) return;

        string axisWord = SelectedAxis?.AxisWord ?? string.Empty;
        string offsetText = GetSelectedWorkOffsetAxisText(axisWord);
        if (string.IsNullOrWhiteSpace(offsetText)) return;

        HasResult = true;
        ProbeResultText = offsetText;
    }

    /// <summary>
    /// A missing parameter reads as 0.0, which never beats a baseline of zero or more.
    /// </summary>
    private double ReadResultParam(int address) {
        var param = paramProvider_.NumberedParameters.Lookup(address);
        return param.HasValue ? param.Value.Value : 0.0;
    }

    /// <summary>
    /// Reads the controller's current copy of the selected offset, converts it to the user's units
    /// and formats the chosen axis as name, axis, value and unit; any missing piece gives an empty
    /// string.
    /// </summary>
    private string GetSelectedWorkOffsetAxisText(string axisWord) {
        var selectedOffset = SelectedWorkOffset;
        if (selectedOffset == null || string.IsNullOrWhiteSpace(axisWord)) return string.Empty;
        var activeOffset = workOffsetController_.GetIndexedOffset(selectedOffset.Index);
        if (activeOffset == null) return string.Empty;

        var displayLinearUnit = units_.GetUserUnit(UnitDetailType.Linear);
        var displayAngularUnit = units_.GetUserUnit(UnitDetailType.Angular);
        var displayOffset = activeOffset.GetInNewUnits(displayLinearUnit, displayAngularUnit);
        int axisIndex = GetAxisIndex(axisWord);
        if (axisIndex < 0) return string.Empty;

        double value = displayOffset.Offset.Position[axisIndex];
        string format = units_.GetValueFormat(displayLinearUnit).BaseFormatString;
        return FormattableString.Invariant(
            $"{selectedOffset.Name} {axisWord} {WizardHelpers.GetDoubleAsInvariantString(value, format)} {displayLinearUnit.Abbreviation}");
    }

    /// <summary>
    /// Matches case-insensitively against MachineStrings.AxisNames, so the returned index lines up
    /// with the offset position array; -1 means no match.
    /// </summary>
    private static int GetAxisIndex(string axisWord) {
        if (string.IsNullOrWhiteSpace(axisWord)) return -1;
        for (int i = 0; i < MachineStrings.AxisNames.Length; i++) {
            if (string.Equals(MachineStrings.AxisNames[i], axisWord, StringComparison.OrdinalIgnoreCase)) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Writes, in order: header comments, the single-use marker, the probe-down requirement, modal
    /// resets, blend tolerance, units, the work offset, attachment selection, optional probe
    /// enable, the probe move, result storage and commit, optional probe disable and M2.
    /// </summary>
    private string GenerateProgramContent() {
        string format = units_.GetValueFormat(activeLinearUnit_!).BaseFormatString;
        // Falls back to the controller's active offset and then to index 0, which
        // GetWorkOffsetCode maps to 54.
        int workOffsetIndex = SelectedWorkOffset?.Index ?? workOffsetController_.GetActiveOffset()?.Index ?? 0;
        string workOffsetCode = GetWorkOffsetCode(workOffsetIndex);
        string axisWord = SelectedAxis?.AxisWord ?? "Z";
        string search = WizardHelpers.GetDoubleAsInvariantString(SearchDistanceVm.UserInput.Value, format);
        string clearance = WizardHelpers.GetDoubleAsInvariantString(ClearanceVm.UserInput.Value, format);

        var sb = new StringBuilder();
        sb.AppendLine("(Single Probe)");
        WizardHelpers.AppendSingleUseProgramMarker(sb);
        WizardHelpers.AppendWorkProbeDownRequirement(sb, SelectedProbeTarget);
        sb.AppendLine(FormattableString.Invariant($"(Probe {SelectedProbeTarget?.DisplayName})"));
        sb.AppendLine(FormattableString.Invariant($"(Work Offset G{workOffsetCode})"));
        sb.AppendLine(FormattableString.Invariant($"(Search {axisWord}{search} {activeLinearUnit_!.Abbreviation})"));
        sb.AppendLine("G17 G80 G90 G40 G54 G94");
        // 0.0254 mm and 0.001 in are the same blend distance in the two units.
        double blendTol = activeLinearUnit_!.Abbreviation == "mm" ? 0.0254 : 0.001;
        sb.AppendLine(FormattableString.Invariant($"G64 P{blendTol:F3}"));
        sb.AppendLine();
        if (activeLinearUnit_!.Abbreviation == "mm") sb.AppendLine("G21 (Units: " + activeLinearUnit_!.Abbreviation + ")");
        else sb.AppendLine("G20 (Units: " + activeLinearUnit_!.Abbreviation + ")");
        sb.AppendLine(FormattableString.Invariant($"G{workOffsetCode}"));
        sb.AppendLine(FormattableString.Invariant($"M106 P{SelectedProbeTarget!.AttachmentNumber} L2"));
        if (SelectedProbeTarget!.EnableMCode > 0) sb.AppendLine(SelectedProbeTarget!.EnableProbeCommand);
        string options = machineSupportsWAxis_ && string.Equals(axisWord, "Z", StringComparison.OrdinalIgnoreCase) ? " L1" : string.Empty;
        sb.AppendLine(FormattableString.Invariant($"{SelectedProbeTarget!.GcodeFamily} {axisWord}{search} R{clearance}{options}"));
        // Copies the probe cycle's #<_value> into parameter 4705 before the commit.
        sb.AppendLine(FormattableString.Invariant($"#{4705}=#<_value>"));
        WizardResultScratch.AppendCommit(sb, 4, "0", 1);
        if (SelectedProbeTarget!.DisableMCode > 0) sb.AppendLine(SelectedProbeTarget!.DisableProbeCommand);
        sb.AppendLine("M2");
        return sb.ToString();
    }

    /// <summary>
    /// Indexes 1 to 9 map to G54 through G59.3, so index 7 gives "59.1" and the line "G59.1"; any
    /// other index falls back to 54.
    /// </summary>
    private static string GetWorkOffsetCode(int index) {
        switch (index) {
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

    public void LockKeys() => keyLocker_.Execute(new LockKeysCommand(this, true));
    public void UnlockKeys() => keyLocker_.Execute(new LockKeysCommand(this, false));
    /// <summary>
    /// A null transition or any state other than Idle disables the inputs.
    /// </summary>
    private void OnProgramRunStateChanged(AutoControlRunStateTransition state) => SetInputsEnabled(state?.CurrentState == AutoControlRunState.Idle);
}
