/*
 * Builds a G-code program that probes a surface and computes a rotary correction angle, then shows
 * the angle once a matching run reports back through numbered parameters. The constructor checks
 * its dependencies, creates the input view models and a GeneratedWizardProgramGuard. The guard is
 * given BuildCurrentFingerprint and a callback that writes its status text. On activation, input
 * changes refresh the validation message and feed the guard, and the Generate command is enabled
 * only when inputs are valid and the guard does not report the generated program as current.
 * GenerateProgramContent assembles the program text and hands it to the file handler together with
 * programGuard_.MarkGenerated. A watch on parameter 4799 drives PopulateResultsIfCurrentRun, which
 * accepts only counter values above the one captured at activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Text;
using DynamicData;
using ReactiveUI;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Probing;

namespace Solsarel.Cnc.Cam.Wizards
{
    public class ProbeLevelSurfaceWizardVm : VmBase, IGeneratedProgramWizardVm
    {
        private string imagePath_ = "Images/probe_level_wiz.png";
        public string ImagePath
        {
            get { return imagePath_; }
            set { this.RaiseAndSetIfChanged(ref imagePath_, value); }
        }

        public const string DescriptionText = 
            "Enter the parameters and press generate.\r\n" +
            "Switch to the generated program in a machine operation workspace.\r\n" +
            "Rotate the part until the surface to level points approximately upward.\r\n" +
            "Jog the probe above the center of the surface. Press Run.";

        private string description_ = DescriptionText;
        public string Description
        {
            get { return description_; }
            set { this.RaiseAndSetIfChanged(ref description_, value); }
        }

        public string GenerateTitle { get { return Translator.Translate("Generate"); } }

        public TitledDoubleTextBoxVm ProbeWidthVm { get; }

        public TitledDoubleTextBoxVm FinalRotaryOffsetVm { get; }

        public TitledValueVm<bool> UseExistingOriginVm { get; }

        public string WorkOffsetTitle { get { return Translator.Translate("Work Offset"); } }

        public IReadOnlyList<WorkOffset> WorkOffsets { get; }

        public string ProbeTargetTitle { get { return Translator.Translate("Probe"); } }

        public IReadOnlyList<ProbeCycleTarget> ProbeTargets { get; }

        public string GeneratedNgcTitle { get { return Translator.Translate("Generated Program"); } }

        public string ResultsTitle { get { return Translator.Translate("Results"); } }

        public string CorrectionAngleTitle { get { return Translator.Translate("Correction Angle"); } }

        private string inputStatusText_ = string.Empty;
        public string InputStatusText
        {
            get { return inputStatusText_; }
            private set { this.RaiseAndSetIfChanged(ref inputStatusText_, value); }
        }

        /// <summary>
        /// HasInputStatus has no backing field, so activation raises PropertyChanged for it each
        /// time InputStatusText changes.
        /// </summary>
        public bool HasInputStatus { get { return !string.IsNullOrWhiteSpace(InputStatusText); } }

        /// <summary>
        /// InputsEnabled and GeneratedProgramIsCurrent read through to the guard; their change
        /// notifications are re-raised from guard subscriptions set up on activation.
        /// </summary>
        public bool InputsEnabled { get { return programGuard_?.InputsEnabled ?? true; } }

        public bool GeneratedProgramIsCurrent { get { return programGuard_?.GeneratedProgramIsCurrent ?? false; } }

        private string debugProgramText_ = string.Empty;
        public string DebugProgramText
        {
            get { return debugProgramText_; }
            private set { this.RaiseAndSetIfChanged(ref debugProgramText_, value); }
        }

        private bool hasResult_;
        public bool HasResult
        {
            get { return hasResult_; }
            private set { this.RaiseAndSetIfChanged(ref hasResult_, value); }
        }

        private string correctionAngleText_ = string.Empty;
        public string CorrectionAngleText
        {
            get { return correctionAngleText_; }
            private set { this.RaiseAndSetIfChanged(ref correctionAngleText_, value); }
        }

        private ProbeCycleTarget selectedProbeTarget_;
        public ProbeCycleTarget SelectedProbeTarget
        {
            get { return selectedProbeTarget_; }
            set { this.RaiseAndSetIfChanged(ref selectedProbeTarget_, value); }
        }

        private WorkOffset selectedWorkOffset_;
        public WorkOffset SelectedWorkOffset
        {
            get { return selectedWorkOffset_; }
            set { this.RaiseAndSetIfChanged(ref selectedWorkOffset_, value); }
        }

        /// <summary>
        /// Assigned anew on each activation and disposed with that activation, so it is null before
        /// the first activation.
        /// </summary>
        public ReactiveCommand<Unit, Unit> GenerateProgram { get; private set; }
        private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
        private readonly IUnitDetailProvider units_;
        private readonly MachineAxisConfig rotaryAxisConfig_;
        private readonly MachineAxisConfig wAxisConfig_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private readonly INcParameterProvider paramProvider_;
        private readonly IWorkOffsetController workOffsetController_;
        private readonly GeneratedWizardProgramGuard programGuard_;
        /// <summary>
        /// Unit that ProbeWidthVm's value is currently expressed in; AssignLinearUnits converts the
        /// stored width whenever this changes.
        /// </summary>
        private UnitDetail activeLinearUnit_;
        private readonly TiltHeadController tiltHeadController_;
        /// <summary>
        /// Last seen value of parameter 4799; results are shown only after the parameter rises
        /// above this value.
        /// </summary>
        private double observedResultCounter_;

        public ProbeLevelSurfaceWizardVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IUnitDetailProvider units, ICommandHandler<CreateNcFileCommand> fileHandler, MachineAxisConfig rotaryAxisConfig, ICommandHandler<LockKeysCommand> keyLocker, TiltHeadController tiltHeadController, MachineAxisConfig wAxisConfig, ProbeOffsetController probeOffsetController, INcParameterProvider paramProvider, IWorkOffsetController workOffsetController, MachineNcProgramWorkspace ncWorkspace, IAutoController autoController)
            : base(schedulerProvider, translator)
        {
            // These dependencies are required, while tiltHeadController and wAxisConfig may be
            // null; GenerateProgramContent checks both before using tilt-head data.
            fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));
            units_ = units ?? throw new ArgumentNullException(nameof(units));
            rotaryAxisConfig_ = rotaryAxisConfig ?? throw new ArgumentNullException(nameof(rotaryAxisConfig));
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            paramProvider_ = paramProvider ?? throw new ArgumentNullException(nameof(paramProvider));
            workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            tiltHeadController_ = tiltHeadController;
            wAxisConfig_ = wAxisConfig;
            programGuard_ = new GeneratedWizardProgramGuard(
                SchedulerProvider,
                Translator,
                ncWorkspace,
                autoController,
                BuildCurrentFingerprint,
                text => {
                InputStatusText = text;
            });

            Title = Translator.Translate("Probe Leveling");

            // The angle unit is read once here, unlike the linear unit, which is re-read on every
            // activation.
            UnitDetail displayUnits = units_.GetUserUnit(UnitDetailType.Angle);
            ValueFormat displayUnitsFormat = units_.GetValueFormat(displayUnits);

            // The lower bound of 0.000001 keeps zero out of the text box;
            // GetInputValidationMessage and the enable condition also require a width above zero.
            ProbeWidthVm = new TitledDoubleTextBoxVm(
                Translator.Translate("Probing Width"),
                SchedulerProvider,
                Translator,
                0.000001,
                double.MaxValue);

            FinalRotaryOffsetVm = new TitledDoubleTextBoxVm(
                Translator.Translate("Rotary Angle Offset"),
                SchedulerProvider,
                Translator,
                double.MinValue,
                double.MaxValue);
            FinalRotaryOffsetVm.SetDisplayUnits(displayUnits.Abbreviation);
            FinalRotaryOffsetVm.SetValueFormat(displayUnitsFormat.BaseFormatString, displayUnitsFormat.BasePrecision);

            ProbeTargets = ProbeCycleTarget.BuildTargets(Translator, probeOffsetController);
            SelectedProbeTarget = ProbeCycleTarget.GetDefaultTarget(ProbeTargets);
            // Snapshot sorted by Index at construction; offsets added to the controller later do
            // not appear in this list.
            WorkOffsets = workOffsetController_.Offsets.Items.OrderBy(x => x.Index).ToList();

            UseExistingOriginVm = new TitledValueVm<bool>
            {
                Title = Translator.Translate("Use existing centerline"),
                Value = true,
            };

            // Starting in inches gives activeLinearUnit_ a value before activation; the first
            // activation then switches to the user's linear unit and converts the width already
            // entered.
            AssignLinearUnits(units_.GetUnitByAbbreviation("in"));

            this.WhenActivated(disposables => {
                // Unit switching, default work-offset selection and the counter snapshot run
                // inside the guard's SuppressInvalidation. Capturing 4799 here means results from
                // runs finished before activation are never displayed.
                programGuard_.SuppressInvalidation(() => {
                    AssignLinearUnits(units_.GetUserUnit(UnitDetailType.LinearAxis));
                    SelectedWorkOffset = WizardHelpers.SelectActiveWorkOffset(
                        WorkOffsets,
                        workOffsetController_);
                    observedResultCounter_ = ReadResultParam(4799);
                });

                // Each change to parameter 4799 is marshalled to the dispatcher before results are
                // checked.
                paramProvider_.NumberedParameters.Watch(4799)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => PopulateResultsIfCurrentRun())
                    .DisposeWith(disposables);

                // Merges five inputs into one stream of Unit. WhenAnyValue emits the current value
                // on subscription, so each subscriber also gets initial emissions.
                var inputsChanged = Observable.Merge(
                    this.WhenAnyValue(x => x.SelectedProbeTarget).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedWorkOffset).Select(_ => Unit.Default),
                    ProbeWidthVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    FinalRotaryOffsetVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    UseExistingOriginVm.WhenAnyValue(x => x.Value).Select(_ => Unit.Default));

                inputsChanged
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => UpdateInputStatus())
                    .DisposeWith(disposables);

                // The guard subscribes to the same input stream and registers its subscriptions
                // with this activation's disposables.
                programGuard_.Activate(inputsChanged, disposables);
                programGuard_
                    .WhenAnyValue(x => x.InputsEnabled)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(InputsEnabled)))
                    .DisposeWith(disposables);
                programGuard_
                    .WhenAnyValue(x => x.GeneratedProgramIsCurrent)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(GeneratedProgramIsCurrent)))
                    .DisposeWith(disposables);

                // CombineLatest emits only after every source has produced a value, so the command
                // stays disabled until fileHandler_.EnabledObs first emits. The final rotary
                // offset and the centerline flag do not affect enabling. For example, a width of 0
                // or an offset of null gives false.
                var enabled = Observable.CombineLatest(
                        fileHandler_.EnabledObs,
                        this.WhenAnyValue(x => x.SelectedProbeTarget),
                        this.WhenAnyValue(x => x.SelectedWorkOffset),
                        this.WhenAnyValue(x => x.InputsEnabled),
                        this.WhenAnyValue(x => x.GeneratedProgramIsCurrent),
                        ProbeWidthVm.UserInput.WhenAnyValue(x => x.Value),
                        (commandEnabled, target, offset, inputsEnabled, generatedCurrent, probeWidth) =>
                            commandEnabled
                            && inputsEnabled
                            && !generatedCurrent
                            && target != null
                            && target.IsValid
                            && offset != null
                            && probeWidth > 0.0)
                    .ObserveOn(SchedulerProvider.Dispatcher);

                GenerateProgram = ReactiveCommand.Create(
                    () => GenerateProgramContent(),
                    enabled).DisposeWith(disposables);

                this.WhenAnyValue(x => x.InputStatusText)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(HasInputStatus)))
                    .DisposeWith(disposables);

                // Sets the status once so the message matches the initial inputs.
                UpdateInputStatus();
            });
        }

        /// <summary>
        /// Does nothing when the unit is unchanged. On the first call activeLinearUnit_ is null, so
        /// the factor is 1.0 and the value is kept. Otherwise the width is multiplied by the
        /// old-to-new factor. With a factor of 25.4 from in to mm, a width of 2 becomes 50.8.
        /// </summary>
        private void AssignLinearUnits(UnitDetail newUnit)
        {
            if (activeLinearUnit_ != newUnit)
            {
                ValueFormat displayUnitsFormat = units_.GetValueFormat(newUnit);
                double conversion = activeLinearUnit_?.GetConversionTo(newUnit) ?? 1.0;
                double probeWidth = ProbeWidthVm.UserInput.Value;
                ProbeWidthVm.SetDisplayUnits(newUnit.Abbreviation);
                ProbeWidthVm.SetValueFormat(displayUnitsFormat.BaseFormatString, displayUnitsFormat.BasePrecision);
                ProbeWidthVm.SetValue(probeWidth * conversion);
                activeLinearUnit_ = newUnit;
            }
        }

        /// <summary>
        /// Validation is repeated here so a stale enabled state cannot generate a program from
        /// invalid inputs; on failure the message is shown and nothing is written.
        /// </summary>
        private void GenerateProgramContent()
        {
            InputStatusText = GetInputValidationMessage();
            if (!string.IsNullOrWhiteSpace(InputStatusText))
            {
                return;
            }
            // Clears any earlier result so the display waits for a run of the new program.
            HasResult = false;
            // Axis index 3 maps to code 1 and any other index maps to 2. Inversion then maps 1 to
            // 3 and 2 to 4. For example, index 3 inverted gives 3. Codes 2 and 4 are also passed
            // to AppendProbeStartup as a flag.
            int rotationAxisInt = (rotaryAxisConfig_.Index.Value == 3) ? 1 : 2;
            if (rotaryAxisConfig_.InvertedAxis.Value)
            {
                rotationAxisInt = (rotationAxisInt == 1) ? 3 : 4;
            }
            string useExistingOriginText = UseExistingOriginVm.Value ? "1" : "0";
            // Falls back from the selected offset to the controller's active offset and then to 0,
            // which GetWorkOffsetCode turns into "0".
            string workCode = GetWorkOffsetCode(SelectedWorkOffset?.Index ?? workOffsetController_.GetActiveOffset()?.Index ?? 0);

            // Add a heading to the ngc file.
            StringBuilder ngcContents = new StringBuilder();
            string linearFormatString = units_.GetValueFormat(activeLinearUnit_).BaseFormatString;
            UnitDetail angularUnits = units_.GetUserUnit(UnitDetailType.Angle);
            string angularFormatString = units_.GetValueFormat(angularUnits).BaseFormatString;
            TiltHeadConfig tiltHeadConfigData = null;
            if (tiltHeadController_ != null)
            {
                tiltHeadConfigData = tiltHeadController_.TiltHeadConfig;
            }
            ngcContents.AppendLine("(Probe Leveling)");
            WizardHelpers.AppendSingleUseProgramMarker(ngcContents);
            WizardHelpers.AppendWorkProbeDownRequirement(ngcContents, SelectedProbeTarget);
            ngcContents.AppendLine(FormattableString.Invariant($"(Probing Width {WizardHelpers.GetDoubleAsInvariantString(ProbeWidthVm.UserInput.Value, linearFormatString)} {activeLinearUnit_.Abbreviation})"));
            ngcContents.AppendLine(FormattableString.Invariant($"(Final Angular Offset {WizardHelpers.GetDoubleAsInvariantString(FinalRotaryOffsetVm.UserInput.Value, angularFormatString)} deg)"));
            ngcContents.AppendLine("G17 G80 G90 G40 G54 G94");
            // Both tolerances are 0.001 inch. The mm value 0.0254 is printed with F3, so the line
            // reads "G64 P0.025".
            double cuttingErrorMm = (activeLinearUnit_.Abbreviation == "mm") ? 0.0254 : 0.001;
            ngcContents.AppendLine(FormattableString.Invariant($"G64 P{cuttingErrorMm:F3}"));
            ngcContents.AppendLine("");
            // Only the abbreviation "mm" selects G21; every other linear unit produces G20.
            if (activeLinearUnit_.Abbreviation == "mm")
            {
                ngcContents.AppendLine("G21 (Units: " + activeLinearUnit_.Abbreviation + ")");
            }
            else
            {
                ngcContents.AppendLine("G20 (Units: " + activeLinearUnit_.Abbreviation + ")");
            }
            ngcContents.AppendLine("");
            ngcContents.AppendLine(SelectedProbeTarget.ToolOffsetCommand);
            // Tilt-head zeroing requires a tilt-head config and a W axis config that is not faked.
            // The target then decides between zeroing W and zeroing the joint axis.
            bool hasTiltHeadConfig = (tiltHeadConfigData != null) && (wAxisConfig_ != null) && (!wAxisConfig_.AxisIsFaked);
            bool zeroWAxis = hasTiltHeadConfig && SelectedProbeTarget.UsesWAxis;
            bool zeroJointAxis = hasTiltHeadConfig && !SelectedProbeTarget.UsesWAxis;
            double cutPositionInActiveUnits = 0.0;
            // The W cut position is stored in the units of Joint1Offset, so it is converted into
            // the active linear unit before being formatted.
            if (zeroWAxis)
            {
                double positionConversion = tiltHeadConfigData.Joint1Offset.Value.LinearUnits.GetConversionTo(activeLinearUnit_);
                cutPositionInActiveUnits = tiltHeadConfigData.WPlasmaCutPosition.Value * positionConversion;
            }

            WizardHelpers.AppendProbeStartup(
                ngcContents,
                SelectedProbeTarget,
                zeroWAxis,
                zeroJointAxis,
                UseExistingOriginVm.Value,
                rotationAxisInt == 2 || rotationAxisInt == 4,
                "plvl_centerline_move",
                WizardHelpers.GetDoubleAsInvariantString(cutPositionInActiveUnits, linearFormatString));
            ngcContents.AppendLine("");
            // The probe cycle line carries the width as X, the final rotary offset as E, the axis
            // code as P, the centerline flag as L (1 or 0) and the work offset code as Q. For
            // example, rotary index 3 not inverted, existing centerline on and offset index 1 give
            // "P1 L1 Q54".
            ngcContents.AppendLine(FormattableString.Invariant(
                $"{SelectedProbeTarget.GetProbeCommand(4)} X{WizardHelpers.GetDoubleAsInvariantString(ProbeWidthVm.UserInput.Value, linearFormatString)} E{WizardHelpers.GetDoubleAsInvariantString(FinalRotaryOffsetVm.UserInput.Value, angularFormatString)} P{rotationAxisInt} L{useExistingOriginText} Q{workCode}"));
            // Stores the cycle's returned value in 4705, which PopulateResultsIfCurrentRun reads
            // as the correction angle.
            ngcContents.AppendLine(FormattableString.Invariant($"#{4705}=#<_value>"));
            WizardResultScratch.AppendCommit(ngcContents, 2, "0", 1);
            // The disable command is emitted only when the target defines a positive DisableMCode.
            if (SelectedProbeTarget.DisableMCode > 0)
            {
                ngcContents.AppendLine(SelectedProbeTarget.DisableProbeCommand);
            }
            ngcContents.AppendLine("M2");
            string ngcFileContents = ngcContents.ToString();
            // DebugProgramText shows exactly the text sent to the file handler.
            DebugProgramText = ngcFileContents;

            fileHandler_.Execute(new CreateNcFileCommand(ngcFileContents, null, null, programGuard_.MarkGenerated));
        }

        private void UpdateInputStatus()
        {
            InputStatusText = GetInputValidationMessage();
        }

        private string GetInputValidationMessage()
        {
            // Checks run in order and the first failure wins, so a missing probe hides all later
            // messages; an empty string means the inputs are valid.
            if (SelectedProbeTarget == null)
            {
                return Translator.Translate("No probe is available.");
            }
            if (!SelectedProbeTarget.IsValid)
            {
                return SelectedProbeTarget.InvalidReason;
            }
            if (SelectedWorkOffset == null)
            {
                return Translator.Translate("Select a work offset.");
            }
            if (ProbeWidthVm.UserInput.Value <= 0.0)
            {
                return Translator.Translate("Probing width must be greater than zero.");
            }
            return string.Empty;
        }

        /// <summary>
        /// The guard receives this function. The string joins the linear unit, target identity,
        /// work offset index, both numeric inputs with round-trip "R" formatting and the centerline
        /// flag, so even a tiny numeric edit yields a different string.
        /// </summary>
        private string BuildCurrentFingerprint()
        {
            return FormattableString.Invariant(
                $"{activeLinearUnit_?.Abbreviation}|{SelectedProbeTarget?.AttachmentNumber}|{SelectedProbeTarget?.ToolNumber}|{SelectedProbeTarget?.GcodeFamily}|{SelectedWorkOffset?.Index}|{ProbeWidthVm.UserInput.Value:R}|{FinalRotaryOffsetVm.UserInput.Value:R}|{UseExistingOriginVm.Value}");
        }

        /// <summary>
        /// The counter must rise above the last seen value. It is recorded before the other checks,
        /// so a rejected report is not examined again. Parameters 4700, 4701 and 4704 are rounded
        /// to the nearest integer and must equal 1, equal 2 and be at least 1. The angle is shown
        /// with four decimals and "deg" whatever the user's angle unit.
        /// </summary>
        private void PopulateResultsIfCurrentRun()
        {
            double activeCounter = ReadResultParam(4799);
            if (activeCounter <= observedResultCounter_)
            {
                return;
            }
            observedResultCounter_ = activeCounter;
            if ((int)Math.Round(ReadResultParam(4700)) != 1)
            {
                return;
            }
            if ((int)Math.Round(ReadResultParam(4701)) != 2)
            {
                return;
            }
            if ((int)Math.Round(ReadResultParam(4704)) < 1)
            {
                return;
            }

            double correctionAngle = ReadResultParam(4705);
            HasResult = true;
            CorrectionAngleText = FormattableString.Invariant($"{correctionAngle:0.0000} deg");
        }

        /// <summary>
        /// A parameter that is absent reads as 0.0, so before any run the counter is 0 and the
        /// rounded checks fail.
        /// </summary>
        private double ReadResultParam(int address)
        {
            var parameter = paramProvider_.NumberedParameters.Lookup(address);
            return parameter.HasValue ? parameter.Value.Value : 0.0;
        }

        /// <summary>
        /// Maps indices 1 to 9 onto work-offset codes 54 through 59.3; any other index, including
        /// the fallback 0, yields "0".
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
                default: return "0";
            }
        }

        /// <summary>
        /// Both calls pass this view model as the lock owner; LockKeys sends true and UnlockKeys
        /// sends false.
        /// </summary>
        public void LockKeys() {
            keyLocker_.Execute(new LockKeysCommand(this, true));
        }
        public void UnlockKeys() {
            keyLocker_.Execute(new LockKeysCommand(this, false));
        }
    }
}
