/*
 * Builds a view model for a two-direction corner probe wizard. It turns the chosen probe, work
 * offset, corner and three length inputs into a G-code program, hands that program to a
 * file-creation command, and shows the resulting work offset values when the machine reports a
 * completed run. After activation, reactive subscriptions keep the state consistent: the generated
 * program is marked stale when an input changes, when the machine returns to idle with different
 * inputs, or when another program becomes active. The same subscriptions drive input validation,
 * the enabled state of the generate command, and reading results from numbered parameters.
 * GenerateProgram, MarkGenerated, ReconcileActiveProgram and PopulateResultsIfCurrentRun pass
 * control through shared fields: a fingerprint of the inputs, the expected program path and a
 * result counter baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards
{
    public class ProbeCornerWizardVm : VmBase, IGeneratedProgramWizardVm
    {
        public const string DescriptionText =
            "Jog the deployed work probe near the corner to touch off.\r\n" +
            "Choose the two probe directions, then run the guarded corner probe cycle.";

        private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
        private readonly IUnitDetailProvider units_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private readonly IWorkOffsetController workOffsetController_;
        private readonly INcParameterProvider paramProvider_;
        private readonly MachineNcProgramWorkspace ncWorkspace_;
        private readonly IAutoController autoController_;

        private UnitDetail activeLinearUnit_;
        /// <summary>
        /// Baseline value of parameter 4799, taken at activation and advanced on each increase;
        /// only an increase above it is treated as a new run's result.
        /// </summary>
        private double observedResultCounter_;
        /// <summary>
        /// Last value written by SetAutoSecondProbeOffset; SeedSecondProbeOffset compares the box
        /// against it to tell a suggested value from one the user typed.
        /// </summary>
        private double autoSecondProbeOffsetValue_;
        /// <summary>
        /// Inputs snapshot built by BuildCurrentFingerprint when the program was generated, used to
        /// ignore change notifications that leave the inputs as they were.
        /// </summary>
        private string lastGeneratedFingerprint_;
        private string expectedProgramPath_;
        /// <summary>
        /// True from MarkGenerated until a non-null active document is seen, so a null document
        /// during loading doesn't mark the program stale.
        /// </summary>
        private bool awaitingExpectedProgram_;
        /// <summary>
        /// While true, InvalidateGeneratedProgramIfNeeded returns at once; it is set only around
        /// the reinitialisation done on activation.
        /// </summary>
        private bool suspendGeneratedProgramInvalidation_;
        private string imagePath_ = "Images/probe_rect_wiz.png";
        private string description_ = DescriptionText;
        private string debugProgramText_ = string.Empty;
        private string runStatusText_ = string.Empty;
        private bool inputsEnabled_ = true;
        private ProbeCycleTarget selectedProbeTarget_;
        private WorkOffset selectedWorkOffset_;
        private ProbeCornerChoice selectedCorner_;
        private bool generatedProgramIsCurrent_;
        /// <summary>
        /// True while RunStatusText holds a validation message, so clearing a validation error
        /// doesn't erase other status text such as "Generate required.".
        /// </summary>
        private bool inputValidationStatusActive_;
        private bool hasResult_;
        private string firstProbeResultText_ = string.Empty;
        private string secondProbeResultText_ = string.Empty;

        public ProbeCornerWizardVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            IUnitDetailProvider units,
            ICommandHandler<CreateNcFileCommand> fileHandler,
            ICommandHandler<LockKeysCommand> keyLocker,
            ProbeOffsetController probeOffsetController,
            IWorkOffsetController workOffsetController,
            MachineNcProgramWorkspace ncWorkspace,
            IAutoController autoController,
            INcParameterProvider paramProvider)
            : base(schedulerProvider, translator)
        {
            units_ = units ?? throw new ArgumentNullException(nameof(units));
            fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            ncWorkspace_ = ncWorkspace ?? throw new ArgumentNullException(nameof(ncWorkspace));
            autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
            paramProvider_ = paramProvider ?? throw new ArgumentNullException(nameof(paramProvider));

            Title = Translator.Translate("Corner Probe");

            // The lower bound of 0.000001 and the checks in InputsAreValid both require a positive
            // search distance; clearance below may be zero.
            SearchDistanceVm = new TitledDoubleTextBoxVm(Translator.Translate("Search Distance"), SchedulerProvider, Translator, 0.000001, double.MaxValue);
            SearchDistanceVm.SetValue(1.0);

            ClearanceVm = new TitledDoubleTextBoxVm(Translator.Translate("Clearance"), SchedulerProvider, Translator, 0.0, double.MaxValue);
            ClearanceVm.SetValue(0.1);

            SecondProbeOffsetVm = new TitledDoubleTextBoxVm(Translator.Translate("Second Probe Offset"), SchedulerProvider, Translator, 0.000001, double.MaxValue);
            // 8.0 / 25.4 is 8 mm expressed in inches, about 0.315, matching the inch unit assigned
            // below; SeedSecondProbeOffset replaces it because it still equals the stored
            // suggestion.
            SetAutoSecondProbeOffset(8.0 / 25.4);

            ProbeTargets = ProbeCycleTarget.BuildTargets(Translator, probeOffsetController)
                .Where(x => x.IsWorkProbe)
                .ToList();
            SelectedProbeTarget = ProbeCycleTarget.GetDefaultTarget(ProbeTargets);

            WorkOffsets = workOffsetController_.Offsets.Items
                .OrderBy(x => x.Index)
                .ToList();
            CornerChoices = new List<ProbeCornerChoice>
            {
                new ProbeCornerChoice("Z", -1, "X",  1),
                new ProbeCornerChoice("Z", -1, "X", -1),
                new ProbeCornerChoice("Z", -1, "Y",  1),
                new ProbeCornerChoice("Z", -1, "Y", -1),
                new ProbeCornerChoice("Y",  1, "X",  1),
                new ProbeCornerChoice("Y",  1, "X", -1),
                new ProbeCornerChoice("Y", -1, "X",  1),
                new ProbeCornerChoice("Y", -1, "X", -1)
            };
            SelectedCorner = CornerChoices.FirstOrDefault();

            // Values are seeded in inches first; this first call has no previous unit, so the
            // conversion factor is 1.0 and the numbers stay as set.
            AssignLinearUnits(units_.GetUnitByAbbreviation("in"));
            // Runs after the unit is known so the probe diameter is converted into that unit
            // before it becomes the suggested offset.
            SeedSecondProbeOffset();

            this.WhenActivated(disposables =>
            {
                // Activation reassigns units, the second offset and the work offset; the flag
                // keeps these changes from counting as user edits that would invalidate a
                // generated program.
                suspendGeneratedProgramInvalidation_ = true;
                // Switches from the inch seed to the user's length unit, converting the three
                // boxes; if the user unit is already inches this does nothing.
                AssignLinearUnits(units_.GetUserUnit(UnitDetailType.Length));
                SeedSecondProbeOffset();
                SelectedWorkOffset = WizardHelpers.SelectActiveWorkOffset(WorkOffsets, workOffsetController_);
                // Records the current counter so results left from earlier runs are not shown; a
                // missing parameter reads as 0.0.
                observedResultCounter_ = ReadResultParam(4799);
                suspendGeneratedProgramInvalidation_ = false;

                paramProvider_.NumberedParameters.Watch(4799)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => PopulateResultsIfCurrentRun())
                    .DisposeWith(disposables);

                // StartWith supplies the current run state, so InputsEnabled is correct before the
                // first change; a null state or any state other than Idle disables inputs.
                autoController_.ProgramRunStateObs
                    .StartWith(autoController_.ProgramRunState)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(t =>
                    {
                        SetInputsEnabled(t?.CurrentState == AutoControlRunState.Idle);
                    })
                    .DisposeWith(disposables);

                ncWorkspace_.WhenAnyValue(x => x.ActiveDocument)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => ReconcileActiveProgram())
                    .DisposeWith(disposables);

                // WhenAnyValue emits each current value on subscription; Skip(1) drops one of
                // these initial emissions, and any other reaches
                // InvalidateGeneratedProgramIfNeeded, whose fingerprint comparison returns early
                // when nothing differs.
                Observable.Merge(
                    this.WhenAnyValue(x => x.SelectedProbeTarget).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedWorkOffset).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedCorner).Select(_ => Unit.Default),
                    SearchDistanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    ClearanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    SecondProbeOffsetVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default))
                    .Skip(1)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => InvalidateGeneratedProgramIfNeeded())
                    .DisposeWith(disposables);

                // Generate is enabled only when the file handler is enabled, the machine is idle,
                // no current generated program exists, a valid probe, offset and corner are
                // selected and the three values pass InputsAreValid; a current program therefore
                // disables it until it is invalidated.
                IObservable<bool> canRun = fileHandler_.EnabledObs
                    .CombineLatest(
                        this.WhenAnyValue(x => x.SelectedProbeTarget),
                        this.WhenAnyValue(x => x.SelectedWorkOffset),
                        this.WhenAnyValue(x => x.SelectedCorner),
                        this.WhenAnyValue(x => x.InputsEnabled),
                        this.WhenAnyValue(x => x.GeneratedProgramIsCurrent),
                        SearchDistanceVm.UserInput.WhenAnyValue(x => x.Value),
                        ClearanceVm.UserInput.WhenAnyValue(x => x.Value),
                        SecondProbeOffsetVm.UserInput.WhenAnyValue(x => x.Value),
                        (enabled, target, offset, corner, inputsEnabled, generatedCurrent, search, clearance, secondOffset) =>
                            enabled &&
                            inputsEnabled &&
                            !generatedCurrent &&
                            target != null &&
                            target.IsValid &&
                            offset != null &&
                            corner != null &&
                            InputsAreValid(search, clearance, secondOffset))
                    .ObserveOn(SchedulerProvider.Dispatcher);

                // The command is created on each activation and disposed with it, so RunProbe is
                // null before the first activation.
                RunProbe = ReactiveCommand.Create(GenerateProgram, canRun).DisposeWith(disposables);

                // HasRunStatus is computed from RunStatusText, so its change notification is
                // raised by hand here.
                this.WhenAnyValue(x => x.RunStatusText)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(HasRunStatus)))
                    .DisposeWith(disposables);

                // No Skip here: validation must run for every value, including the initial ones;
                // the call below also sets the status once directly.
                Observable.Merge(
                    this.WhenAnyValue(x => x.SelectedProbeTarget).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedWorkOffset).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedCorner).Select(_ => Unit.Default),
                    SearchDistanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    ClearanceVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    SecondProbeOffsetVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default))
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => UpdateInputValidationStatus())
                    .DisposeWith(disposables);

                UpdateInputValidationStatus();
            });
        }

        public string ImagePath
        {
            get { return imagePath_; }
            set { this.RaiseAndSetIfChanged(ref imagePath_, value); }
        }

        public string Description
        {
            get { return description_; }
            set { this.RaiseAndSetIfChanged(ref description_, value); }
        }

        /// <summary>
        /// The command behind this title is RunProbe; it writes the program through the file
        /// handler and does not start the machine itself.
        /// </summary>
        public string RunTitle => Translator.Translate("Generate");

        public string ProbeTargetTitle => Translator.Translate("Probe");

        public string WorkOffsetTitle => Translator.Translate("Work Offset");

        public string CornerTitle => Translator.Translate("Corner");

        public string GeneratedNgcTitle => Translator.Translate("Generated Program");

        public string ResultsTitle => Translator.Translate("Results");

        public string FirstProbeTitle => Translator.Translate("First Probe");

        public string SecondProbeTitle => Translator.Translate("Second Probe");

        public IReadOnlyList<ProbeCycleTarget> ProbeTargets { get; }

        public IReadOnlyList<WorkOffset> WorkOffsets { get; }

        public IReadOnlyList<ProbeCornerChoice> CornerChoices { get; }

        public TitledDoubleTextBoxVm SearchDistanceVm { get; }

        public TitledDoubleTextBoxVm ClearanceVm { get; }

        public TitledDoubleTextBoxVm SecondProbeOffsetVm { get; }

        public string DebugProgramText
        {
            get { return debugProgramText_; }
            private set { this.RaiseAndSetIfChanged(ref debugProgramText_, value); }
        }

        public ProbeCycleTarget SelectedProbeTarget
        {
            get { return selectedProbeTarget_; }
            set { this.RaiseAndSetIfChanged(ref selectedProbeTarget_, value); }
        }

        public WorkOffset SelectedWorkOffset
        {
            get { return selectedWorkOffset_; }
            set { this.RaiseAndSetIfChanged(ref selectedWorkOffset_, value); }
        }

        public ProbeCornerChoice SelectedCorner
        {
            get { return selectedCorner_; }
            set { this.RaiseAndSetIfChanged(ref selectedCorner_, value); }
        }

        public string RunStatusText
        {
            get { return runStatusText_; }
            private set { this.RaiseAndSetIfChanged(ref runStatusText_, value); }
        }

        public bool HasRunStatus => !string.IsNullOrWhiteSpace(RunStatusText);

        public bool InputsEnabled
        {
            get { return inputsEnabled_; }
            private set { this.RaiseAndSetIfChanged(ref inputsEnabled_, value); }
        }

        /// <summary>
        /// Set by MarkGenerated after the file handler reports a path and cleared by
        /// ClearGenerated; while true RunProbe is disabled.
        /// </summary>
        public bool GeneratedProgramIsCurrent
        {
            get { return generatedProgramIsCurrent_; }
            private set { this.RaiseAndSetIfChanged(ref generatedProgramIsCurrent_, value); }
        }

        public bool HasResult
        {
            get { return hasResult_; }
            private set { this.RaiseAndSetIfChanged(ref hasResult_, value); }
        }

        public string FirstProbeResultText
        {
            get { return firstProbeResultText_; }
            private set { this.RaiseAndSetIfChanged(ref firstProbeResultText_, value); }
        }

        public string SecondProbeResultText
        {
            get { return secondProbeResultText_; }
            private set { this.RaiseAndSetIfChanged(ref secondProbeResultText_, value); }
        }

        public ReactiveCommand<Unit, Unit> RunProbe { get; private set; }

        /// <summary>
        /// Edits made while a program runs are ignored by InvalidateGeneratedProgramIfNeeded
        /// because InputsEnabled is false, so they are checked again when the machine returns to
        /// idle.
        /// </summary>
        private void SetInputsEnabled(bool enabled)
        {
            InputsEnabled = enabled;
            if (enabled)
            {
                InvalidateGeneratedProgramIfNeeded();
            }
        }

        /// <summary>
        /// Reference equality check: assigning the same unit again leaves the values untouched,
        /// which keeps repeated activations from converting twice.
        /// </summary>
        private void AssignLinearUnits(UnitDetail newUnit)
        {
            if (activeLinearUnit_ == newUnit)
            {
                return;
            }

            ValueFormat newFormat = units_.GetValueFormat(newUnit);
            // Factor from the previous unit to the new one; with no previous unit it is 1.0. For
            // example, if inch to millimetre gives 25.4, a search distance of 1.0 becomes 25.4.
            double conversion = activeLinearUnit_?.GetConversionTo(newUnit) ?? 1.0;
            ConvertLengthBox(SearchDistanceVm, conversion, newUnit, newFormat);
            ConvertLengthBox(ClearanceVm, conversion, newUnit, newFormat);
            ConvertLengthBox(SecondProbeOffsetVm, conversion, newUnit, newFormat);

            // Stored only after all three boxes are converted, so the next call converts from this
            // unit.
            activeLinearUnit_ = newUnit;
        }

        private static void ConvertLengthBox(TitledDoubleTextBoxVm vm, double conversion, UnitDetail unit, ValueFormat format)
        {
            // The value is read before the display unit and format change, then written back
            // scaled under the new unit and format.
            double currentValue = vm.UserInput.Value;
            vm.SetDisplayUnits(unit.Abbreviation);
            vm.SetValueFormat(format.BaseFormatString, format.BasePrecision);
            vm.SetValue(currentValue * conversion);
        }

        /// <summary>
        /// Replaces the second probe offset with the probe diameter only when the box is not
        /// positive or still equals the last suggestion within 0.0000001; a value the user typed,
        /// such as 0.25 against a suggestion of 0.315, is kept.
        /// </summary>
        private void SeedSecondProbeOffset()
        {
            if (SelectedProbeTarget == null)
            {
                return;
            }

            double currentValue = SecondProbeOffsetVm.UserInput.Value;
            if (currentValue > 0.0 && Math.Abs(currentValue - autoSecondProbeOffsetValue_) > 0.0000001)
            {
                return;
            }

            double suggestedValue = GetProbeDiameterInActiveUnits();
            SetAutoSecondProbeOffset(suggestedValue);
        }

        private void SetAutoSecondProbeOffset(double value)
        {
            autoSecondProbeOffsetValue_ = value;
            SecondProbeOffsetVm.SetValue(value);
        }

        /// <summary>
        /// Requires SelectedProbeTarget to be non-null. A target without a diameter unit is read in
        /// millimetres, and a diameter of zero or less becomes 8.0 in that unit; 8 mm converted to
        /// inches gives about 0.315.
        /// </summary>
        private double GetProbeDiameterInActiveUnits()
        {
            UnitDetail probeDiameterUnit = SelectedProbeTarget.ProbeDiameterUnit ?? units_.GetUnitByAbbreviation("mm");
            double probeDiameter = SelectedProbeTarget.ProbeDiameter;
            if (probeDiameter <= 0.0)
            {
                probeDiameter = 8.0;
            }

            if (activeLinearUnit_ != null && probeDiameterUnit != null)
            {
                return probeDiameter * probeDiameterUnit.GetConversionTo(activeLinearUnit_);
            }

            return probeDiameter;
        }

        /// <summary>
        /// Clears the previous status and result, stops with a validation message if an input is
        /// invalid, and otherwise writes the program; GeneratedProgramIsCurrent changes only when
        /// the file handler invokes MarkGenerated with the program path.
        /// </summary>
        private void GenerateProgram()
        {
            RunStatusText = string.Empty;
            HasResult = false;
            string validationMessage = GetInputValidationMessage();
            if (!string.IsNullOrWhiteSpace(validationMessage))
            {
                inputValidationStatusActive_ = true;
                RunStatusText = validationMessage;
                return;
            }

            string programContent = GenerateProgramContent();
            DebugProgramText = programContent;
            fileHandler_.Execute(new CreateNcFileCommand(programContent, "cornerprobe", null, MarkGenerated));
        }

        /// <summary>
        /// Same rules as GetInputValidationMessage, taking the values as arguments so the canRun
        /// pipeline can use the values it combined.
        /// </summary>
        private static bool InputsAreValid(double searchDistance, double clearance, double secondProbeOffset)
        {
            return searchDistance > 0.0 && clearance >= 0.0 && secondProbeOffset > 0.0;
        }

        /// <summary>
        /// Checks run in order and only the first failure is returned; an empty string means all
        /// three inputs are valid.
        /// </summary>
        private string GetInputValidationMessage()
        {
            if (SearchDistanceVm.UserInput.Value <= 0.0)
            {
                return Translator.Translate("Search distance must be greater than zero.");
            }

            if (ClearanceVm.UserInput.Value < 0.0)
            {
                return Translator.Translate("Clearance must be zero or greater.");
            }

            if (SecondProbeOffsetVm.UserInput.Value <= 0.0)
            {
                return Translator.Translate("Second probe offset must be greater than zero.");
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets the status to the current validation error, or clears it only if the status was
        /// showing a validation error, leaving "Generate required." and similar messages in place.
        /// </summary>
        private void UpdateInputValidationStatus()
        {
            string validationMessage = GetInputValidationMessage();
            if (!string.IsNullOrWhiteSpace(validationMessage))
            {
                inputValidationStatusActive_ = true;
                RunStatusText = validationMessage;
            }
            else if (inputValidationStatusActive_)
            {
                inputValidationStatusActive_ = false;
                RunStatusText = string.Empty;
            }
        }

        /// <summary>
        /// Acts only when not suspended, the machine is idle and a generated program is current; if
        /// the fingerprint still matches, as after changing a value and changing it back, nothing
        /// happens.
        /// </summary>
        private void InvalidateGeneratedProgramIfNeeded()
        {
            if (suspendGeneratedProgramInvalidation_ || !InputsEnabled || !GeneratedProgramIsCurrent)
            {
                return;
            }

            if (string.Equals(lastGeneratedFingerprint_, BuildCurrentFingerprint(), StringComparison.Ordinal))
            {
                return;
            }

            ClearGenerated();
            RunStatusText = Translator.Translate("Generate required.");
            // Unlike ClearGeneratedForProgramChange, an input change also unloads the active
            // program through GeneratedWizardProgramGuard, since it no longer matches the inputs.
            GeneratedWizardProgramGuard.UnloadActiveProgramIfSingleUseWizard(ncWorkspace_);
        }

        /// <summary>
        /// Callback from the file handler. The fingerprint is taken now, from the inputs at
        /// callback time, and a null path is stored as empty.
        /// </summary>
        private void MarkGenerated(string programPath)
        {
            lastGeneratedFingerprint_ = BuildCurrentFingerprint();
            expectedProgramPath_ = programPath ?? string.Empty;
            awaitingExpectedProgram_ = true;
            GeneratedProgramIsCurrent = true;
        }

        /// <summary>
        /// Runs on each change of the workspace's active document while a generated program is
        /// current. A null document while awaiting the new file is ignored; a null document after
        /// that, or any document whose main file path differs from the expected path, marks the
        /// program stale.
        /// </summary>
        private void ReconcileActiveProgram()
        {
            if (!GeneratedProgramIsCurrent)
            {
                return;
            }

            NcProgram activeDocument = ncWorkspace_.ActiveDocument;
            if (activeDocument == null)
            {
                if (awaitingExpectedProgram_)
                {
                    return;
                }

                ClearGeneratedForProgramChange();
                return;
            }

            // The first non-null document ends the waiting period, so a later null document counts
            // as the program being unloaded.
            awaitingExpectedProgram_ = false;
            string activeProgramPath = activeDocument.InterpMainFile?.File?.FileName;
            if (GeneratedWizardProgramGuard.ProgramPathsEqual(expectedProgramPath_, activeProgramPath))
            {
                return;
            }

            ClearGeneratedForProgramChange();
        }

        private void ClearGeneratedForProgramChange()
        {
            ClearGenerated();
            RunStatusText = Translator.Translate("Generate required.");
        }

        private void ClearGenerated()
        {
            expectedProgramPath_ = string.Empty;
            awaitingExpectedProgram_ = false;
            GeneratedProgramIsCurrent = false;
        }

        /// <summary>
        /// Pipe-separated, culture-invariant summary of every input that affects the program; null
        /// selections give empty fields, and the "R" format keeps full precision so even a tiny
        /// value change alters the string.
        /// </summary>
        private string BuildCurrentFingerprint()
        {
            return FormattableString.Invariant($"{activeLinearUnit_?.Abbreviation}|{SelectedProbeTarget?.AttachmentNumber}|{SelectedProbeTarget?.ToolNumber}|{SelectedProbeTarget?.GcodeFamily}|{SelectedWorkOffset?.Index}|{SelectedCorner?.DiagramKey}|{SearchDistanceVm.UserInput.Value:R}|{ClearanceVm.UserInput.Value:R}|{SecondProbeOffsetVm.UserInput.Value:R}");
        }

        /// <summary>
        /// Runs on each change of parameter 4799. The counter must exceed the baseline, and the
        /// baseline advances before the other checks, so a failed run is not reconsidered later.
        /// Result code 4700 must round to 1 and profile code 4701 to 5, the value the generated
        /// program passes to WizardResultScratch.AppendCommit.
        /// </summary>
        private void PopulateResultsIfCurrentRun()
        {
            double resultCounter = ReadResultParam(4799);
            if (resultCounter <= observedResultCounter_)
            {
                return;
            }

            observedResultCounter_ = resultCounter;

            int resultCode = (int)Math.Round(ReadResultParam(4700));
            if (resultCode != 1)
            {
                return;
            }

            int profileCode = (int)Math.Round(ReadResultParam(4701));
            if (profileCode != 5)
            {
                return;
            }

            // The displayed results are the selected work offset's stored values for the two
            // probed axes, not the raw values saved in 4705 and 4706.
            string firstAxisWord = SelectedCorner?.FirstAxisWord ?? string.Empty;
            string secondAxisWord = SelectedCorner?.SecondAxisWord ?? string.Empty;
            string firstText = GetSelectedWorkOffsetAxisText(firstAxisWord);
            string secondText = GetSelectedWorkOffsetAxisText(secondAxisWord);
            // Both texts are needed; if either axis cannot be resolved, HasResult stays false and
            // earlier result texts are left in place.
            if (string.IsNullOrWhiteSpace(firstText) || string.IsNullOrWhiteSpace(secondText))
            {
                return;
            }

            HasResult = true;
            FirstProbeResultText = firstText;
            SecondProbeResultText = secondText;
        }

        private double ReadResultParam(int address)
        {
            // A missing parameter reads as 0.0, which never exceeds a baseline of 0.0 or more.
            DynamicData.Kernel.Optional<NcParameter> param = paramProvider_.NumberedParameters.Lookup(address);
            return param.HasValue ? param.Value.Value : 0.0;
        }

        private string GetSelectedWorkOffsetAxisText(string axisWord)
        {
            WorkOffset selectedOffset = SelectedWorkOffset;
            if (selectedOffset == null || string.IsNullOrWhiteSpace(axisWord))
            {
                return string.Empty;
            }

            // The offset is fetched again by index from the controller rather than taken from the
            // WorkOffsets list entry.
            WorkOffset currentOffset = workOffsetController_.GetIndexedOffset(selectedOffset.Index);
            if (currentOffset == null)
            {
                return string.Empty;
            }

            UnitDetail storedUnits = units_.GetUserUnit(UnitDetailType.Length);
            UnitDetail angularUnits = units_.GetUserUnit(UnitDetailType.Angle);
            // Values are converted into the user's length and angle units before display.
            WorkOffset displayOffset = currentOffset.GetInNewUnits(storedUnits, angularUnits);

            int axisIndex = GetAxisIndex(axisWord);
            if (axisIndex < 0)
            {
                return string.Empty;
            }

            double value = displayOffset.Offset.Position[axisIndex];
            string formatString = units_.GetValueFormat(storedUnits).BaseFormatString;
            // Produces text of the form "<offset name> X <value> <unit>", with the value formatted
            // invariantly using the unit's base format string.
            return FormattableString.Invariant($"{selectedOffset.Name} {axisWord} {WizardHelpers.GetDoubleAsInvariantString(value, formatString)} {storedUnits.Abbreviation}");
        }

        /// <summary>
        /// Matches the axis word against MachineStrings.AxisNames ignoring case and returns its
        /// position, which indexes Offset.Position; -1 means blank or unknown.
        /// </summary>
        private static int GetAxisIndex(string axisWord)
        {
            if (string.IsNullOrWhiteSpace(axisWord))
            {
                return -1;
            }

            for (int i = 0; i < MachineStrings.AxisNames.Length; i++)
            {
                if (string.Equals(MachineStrings.AxisNames[i], axisWord, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Requires SelectedProbeTarget, SelectedCorner and activeLinearUnit_ to be non-null. With
        /// search 1.0, clearance 0.1, probe diameter 0.315 (radius 0.1575) and second offset 0.315,
        /// secondMoveDistance is 0.415 and sideDepth is 1.2575 for a guarded corner or 0.315
        /// otherwise; with a first sign of -1 and a second sign of 1, firstTarget is -1.0,
        /// secondTarget is 1.0 and sideMove is -sideDepth.
        /// </summary>
        private string GenerateProgramContent()
        {
            string baseFormatString = units_.GetValueFormat(activeLinearUnit_).BaseFormatString;
            // Falls back to the active offset's index and then to 0, which GetWorkOffsetCode maps
            // to 54.
            string workOffsetCode = GetWorkOffsetCode(SelectedWorkOffset?.Index ?? workOffsetController_.GetActiveOffset()?.Index ?? 0);
            double searchDistance = SearchDistanceVm.UserInput.Value;
            double clearance = ClearanceVm.UserInput.Value;
            double probeRadius = GetProbeDiameterInActiveUnits() / 2.0;
            double secondOffset = SecondProbeOffsetVm.UserInput.Value;
            double secondMoveDistance = secondOffset + clearance;
            double sideDepth = SelectedCorner.NeedsGuardedSideDepth ? searchDistance + probeRadius + clearance : secondOffset;
            double firstTarget = SelectedCorner.FirstSign * searchDistance;
            double secondTarget = SelectedCorner.SecondSign * searchDistance;
            double sideMove = -SelectedCorner.SecondSign * sideDepth;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("(Corner Probe)");
            WizardHelpers.AppendSingleUseProgramMarker(sb);
            WizardHelpers.AppendWorkProbeDownRequirement(sb, SelectedProbeTarget);
            sb.AppendLine(FormattableString.Invariant($"(Probe {SelectedProbeTarget?.DisplayName ?? string.Empty})"));
            sb.AppendLine(FormattableString.Invariant($"(Work Offset G{workOffsetCode})"));
            sb.AppendLine(FormattableString.Invariant($"(Corner {SelectedCorner.DisplayName})"));
            // Standard modal reset: XY plane, canned cycles cancelled, absolute distance, cutter
            // compensation off, G54, feed per minute; the selected offset is applied further down.
            sb.AppendLine("G17 G80 G90 G40 G54 G94");
            const double mmPathTolerance = 0.0254;
            const double inchPathTolerance = 0.001;
            // Both tolerances are the same physical distance, since 0.001 inch is 0.0254 mm. Any
            // unit other than "mm" is treated as inches, and the F3 format writes the millimetre
            // value as 0.025.
            double pathTolerance = activeLinearUnit_.Abbreviation == "mm" ? mmPathTolerance : inchPathTolerance;
            sb.AppendLine(FormattableString.Invariant($"G64 P{pathTolerance:F3}"));
            sb.AppendLine();
            // The same "mm" test picks G21 or G20, so the program's units match the unit the
            // values were converted into.
            if (activeLinearUnit_.Abbreviation == "mm")
            {
                sb.AppendLine($"G21 (Units: {activeLinearUnit_.Abbreviation})");
            }
            else
            {
                sb.AppendLine($"G20 (Units: {activeLinearUnit_.Abbreviation})");
            }
            sb.AppendLine(FormattableString.Invariant($"G{workOffsetCode}"));
            sb.AppendLine(FormattableString.Invariant($"M106 P{SelectedProbeTarget.AttachmentNumber} L2"));
            if (SelectedProbeTarget.EnableMCode > 0)
            {
                sb.AppendLine(SelectedProbeTarget.EnableProbeCommand);
            }

            // First probe along the first axis toward the signed search distance with clearance as
            // the R word; its result is then copied into parameter 4705.
            sb.AppendLine(FormattableString.Invariant($"{SelectedProbeTarget.GcodeFamily} {SelectedCorner.FirstAxisWord}{WizardHelpers.GetDoubleAsInvariantString(firstTarget, baseFormatString)} R{WizardHelpers.GetDoubleAsInvariantString(clearance, baseFormatString)}"));
            sb.AppendLine(FormattableString.Invariant($"#{4705}=#<_value>"));
            // Incremental rapid along the second axis in the opposite direction to the second
            // probe, followed by G90 to restore absolute mode for the lines that follow.
            sb.AppendLine(FormattableString.Invariant($"G91 G00 {SelectedCorner.SecondAxisWord}{WizardHelpers.GetDoubleAsInvariantString(sideMove, baseFormatString)}"));
            sb.AppendLine("G90");
            if (SelectedCorner.NeedsGuardedSideDepth)
            {
                // Only guarded corners get this call, which passes the negated secondMoveDistance
                // between two arguments of 3.
                sb.AppendLine(FormattableString.Invariant($"O<probe_guarded_move> call [3] [-{WizardHelpers.GetDoubleAsInvariantString(secondMoveDistance, baseFormatString)}] [3]"));
            }

            // Second probe along the second axis toward its signed search distance; its result is
            // saved in parameter 4706.
            sb.AppendLine(FormattableString.Invariant($"{SelectedProbeTarget.GcodeFamily} {SelectedCorner.SecondAxisWord}{WizardHelpers.GetDoubleAsInvariantString(secondTarget, baseFormatString)} R{WizardHelpers.GetDoubleAsInvariantString(clearance, baseFormatString)}"));
            sb.AppendLine(FormattableString.Invariant($"#{4706}=#<_value>"));

            // For guarded corners, Z returns to clearance plus probe radius, 0.2575 in the example
            // above, and then the second axis moves to 0 in work coordinates.
            if (SelectedCorner.NeedsGuardedSideDepth)
            {
                double retractZ = clearance + probeRadius;
                sb.AppendLine(FormattableString.Invariant($"G90 G00 Z{WizardHelpers.GetDoubleAsInvariantString(retractZ, baseFormatString)}"));
                sb.AppendLine(FormattableString.Invariant($"G90 G00 {SelectedCorner.SecondAxisWord}0"));
            }

            WizardResultScratch.AppendCommit(sb, 5, "0", 2);

            // The disable command is emitted only when a disable M-code is configured, matching
            // the enable step above; M2 then ends the program.
            if (SelectedProbeTarget.DisableMCode > 0)
            {
                sb.AppendLine(SelectedProbeTarget.DisableProbeCommand);
            }
            sb.AppendLine("M2");

            return sb.ToString();
        }

        /// <summary>
        /// Maps offset indexes 1 to 9 onto G54 to G59.3, so index 7 gives 59.1; 0, negative or
        /// larger indexes fall back to 54.
        /// </summary>
        private static string GetWorkOffsetCode(int index)
        {
            switch (index)
            {
                case 1:
                    return "54";
                case 2:
                    return "55";
                case 3:
                    return "56";
                case 4:
                    return "57";
                case 5:
                    return "58";
                case 6:
                    return "59";
                case 7:
                    return "59.1";
                case 8:
                    return "59.2";
                case 9:
                    return "59.3";
                default:
                    return "54";
            }
        }

        /// <summary>
        /// Sends a lock request owned by this view model; UnlockKeys sends the matching release
        /// with false.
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
