/*
 * Generates a single-use G-code program that probes a calibration gauge bore with the work probe
 * for a chosen number of cycles, then shows the statistics that program leaves in numbered
 * parameters. Cycle count and inspected bore size are validated against the probe's diameter,
 * feeds and the gauge's maximum probe depth. A GeneratedWizardProgramGuard receives a fingerprint
 * of every input, so Generate stays disabled while the last generated program still matches them.
 * Subscriptions set up on activation keep the status text, the command's enabled state, the gauge
 * profile and the result display in step. Results are shown only when the result header matches
 * this program and its run counter has moved past the baseline read at activation.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards
{
    // Short fixed-count diagnostic.
    public class WorkProbeStressWizardVm : VmBase, IGeneratedProgramWizardVm
    {
        private const int DefaultCycleCount = 100;
        private const int MaximumCycleCount = 10000;
        /// <summary>
        /// Number of result values announced in the header; the generated program clears
        /// CompletedCyclesParam + 1 through CompletedCyclesParam + 21, that is parameters 4706 to
        /// 4726.
        /// </summary>
        private const int ResultValueCount = 22;

        /// <summary>
        /// Result header addresses; PopulateResultsIfCurrentRun checks status, command and count
        /// here before it reads any value.
        /// </summary>
        private const int ResultStatusParam = 4700;
        private const int ResultCommandParam = 4701;
        private const int ResultRunParam = 4702;
        private const int ResultFlagParam = 4703;
        private const int ResultCountParam = 4704;
        private const int CompletedCyclesParam = 4705;
        private const int RequestedCyclesParam = 4706;
        /// <summary>
        /// Run counter read once on activation as a baseline and used by the program to number its
        /// own run as this value plus one.
        /// </summary>
        private const int CommittedRunParam = 4799;
        private const int ResultStatusValid = 1;
        private const int StressProgramCommand = 11;

        private readonly CalibrationGauge gauge_ = CalibrationGauge.Default;
        private readonly IUnitDetailProvider units_;
        private readonly CalibrationGaugeSettings gaugeSettings_;
        private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private readonly ProbeOffsetController probeController_;
        private readonly INcParameterProvider paramProvider_;
        /// <summary>
        /// Left at whatever TryGetProbeByRole returns; it only means something when
        /// WorkProbeInstalled is true.
        /// </summary>
        private readonly int probeIndex_;
        /// <summary>
        /// Set to -1 when no work probe is found, which makes AttachmentResolved false and blocks
        /// generation.
        /// </summary>
        private readonly int attachmentNumber_;
        /// <summary>
        /// A value of 0 means no enable or disable M-code is written into the program.
        /// </summary>
        private readonly int enableMCode_;
        private readonly int disableMCode_;
        private readonly GeneratedWizardProgramGuard programGuard_;

        /// <summary>
        /// Starts as inches and is replaced by the user's length unit on activation; program units,
        /// conversions and result labels all use it.
        /// </summary>
        private UnitDetail activeLinearUnit_;
        /// <summary>
        /// Highest run counter already accounted for; results whose counters do not exceed it are
        /// ignored.
        /// </summary>
        private double observedResultCounter_;
        private string debugProgramText_ = string.Empty;
        private string inputStatusText_ = string.Empty;
        private string progressText_ = string.Empty;
        private string latestMeasurementsText_ = string.Empty;
        private string dimensionalAccuracyText_ = string.Empty;
        private string repeatabilityText_ = string.Empty;
        private bool hasResult_;

        public const string DescriptionText =
            "Lower the work probe, then jog the stylus roughly over the bore center, inside the bore and clear of the bottom.\r\n" +
            "Enter the inspected gauge dimensions and cycle count, then Generate and Run. The program stops on a probe or geometry failure and does not change calibration or offset values.";

        public bool WorkProbeInstalled { get; }
        public bool AttachmentResolved { get { return WorkProbeInstalled && attachmentNumber_ >= 0; } }
        public string Description { get { return Translator.Translate(DescriptionText); } }
        public string GaugeName { get { return gauge_.Name; } }
        public string GenerateTitle { get { return Translator.Translate("Generate"); } }
        public string GeneratedNgcTitle { get { return Translator.Translate("Generated Program"); } }
        public string ResultsTitle { get { return Translator.Translate("Stress Results"); } }
        public string ProgressTitle { get { return Translator.Translate("Cycles"); } }
        public string LatestMeasurementsTitle { get { return Translator.Translate("Latest Measurements"); } }
        public string DimensionalAccuracyTitle { get { return Translator.Translate("Dimensional Accuracy vs. Inspected Gauge"); } }
        public string RepeatabilityTitle { get { return Translator.Translate("Repeatability Spread (Maximum - Minimum)"); } }
        public string ProbeSetupText { get { return BuildProbeSetupText(); } }

        public TitledIntTextBoxVm CycleCountVm { get; }
        public TitledDoubleTextBoxVm BoreDiameterVm { get; }
        public TitledDoubleTextBoxVm BoreDepthVm { get; }
        public string DebugProgramText { get { return debugProgramText_; } private set { this.RaiseAndSetIfChanged(ref debugProgramText_, value); } }
        public string InputStatusText { get { return inputStatusText_; } private set { this.RaiseAndSetIfChanged(ref inputStatusText_, value); } }
        public bool HasInputStatus { get { return !string.IsNullOrWhiteSpace(InputStatusText); } }
        public bool InputsEnabled { get { return programGuard_?.InputsEnabled ?? true; } }
        public bool GeneratedProgramIsCurrent { get { return programGuard_?.GeneratedProgramIsCurrent ?? false; } }
        public bool HasResult { get { return hasResult_; } private set { this.RaiseAndSetIfChanged(ref hasResult_, value); } }
        public string ProgressText { get { return progressText_; } private set { this.RaiseAndSetIfChanged(ref progressText_, value); } }
        public string LatestMeasurementsText { get { return latestMeasurementsText_; } private set { this.RaiseAndSetIfChanged(ref latestMeasurementsText_, value); } }
        public string DimensionalAccuracyText { get { return dimensionalAccuracyText_; } private set { this.RaiseAndSetIfChanged(ref dimensionalAccuracyText_, value); } }
        public string RepeatabilityText { get { return repeatabilityText_; } private set { this.RaiseAndSetIfChanged(ref repeatabilityText_, value); } }
        /// <summary>
        /// Created inside WhenActivated, so it is null before the first activation and is rebuilt
        /// on each activation.
        /// </summary>
        public ReactiveCommand<Unit, Unit> GenerateProgram { get; private set; }

        public WorkProbeStressWizardVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            IUnitDetailProvider units,
            CalibrationGaugeSettings gaugeSettings,
            ICommandHandler<CreateNcFileCommand> fileHandler,
            ICommandHandler<LockKeysCommand> keyLocker,
            ProbeOffsetController probeController,
            INcParameterProvider paramProvider,
            MachineNcProgramWorkspace ncWorkspace,
            IAutoController autoController)
            : base(schedulerProvider, translator)
        {
            if (units == null) { throw new ArgumentNullException(nameof(units)); }
            if (gaugeSettings == null) { throw new ArgumentNullException(nameof(gaugeSettings)); }
            if (fileHandler == null) { throw new ArgumentNullException(nameof(fileHandler)); }
            if (keyLocker == null) { throw new ArgumentNullException(nameof(keyLocker)); }
            if (probeController == null) { throw new ArgumentNullException(nameof(probeController)); }
            if (paramProvider == null) { throw new ArgumentNullException(nameof(paramProvider)); }

            units_ = units;
            gaugeSettings_ = gaugeSettings;
            fileHandler_ = fileHandler;
            keyLocker_ = keyLocker;
            probeController_ = probeController;
            paramProvider_ = paramProvider;
            // The guard receives the fingerprint callback and a setter it can use to write
            // InputStatusText.
            programGuard_ = new GeneratedWizardProgramGuard(
                SchedulerProvider,
                Translator,
                ncWorkspace,
                autoController,
                BuildCurrentFingerprint,
                text => InputStatusText = text);

            Title = Translator.Translate("Work Probe Stress");
            ProbeMachineDef found = default;
            // Looks up the probe registered for the work-probe role; its index and definition
            // supply the attachment number and M-codes.
            WorkProbeInstalled = probeController_.TryGetProbeByRole(ProbeRole.WorkProbe, out probeIndex_, out found);
            attachmentNumber_ = WorkProbeInstalled ? found.AttachmentNumber : -1;
            enableMCode_ = WorkProbeInstalled ? found.EnableMCode : 0;
            disableMCode_ = WorkProbeInstalled ? found.DisableMCode : 0;

            // Accepts 1 to 10000 cycles and starts at 100.
            CycleCountVm = new TitledIntTextBoxVm(
                Translator.Translate("Cycle Count"),
                SchedulerProvider,
                Translator,
                1,
                MaximumCycleCount);
            CycleCountVm.SetValue(DefaultCycleCount);

            // The text boxes below are set up in the user's length unit, while activeLinearUnit_
            // stays inches until activation replaces it.
            activeLinearUnit_ = units_.GetUnitByAbbreviation("in");
            UnitDetail fallbackUnit = units_.GetUserUnit(UnitDetailType.Length);
            ValueFormat format = ((IValueFormatProvider<UnitDetail>)units_).GetValueFormat(fallbackUnit);
            // A lower bound of 0.000001 keeps both dimensions positive; validation rechecks that
            // they are greater than zero.
            BoreDiameterVm = new TitledDoubleTextBoxVm(
                Translator.Translate("Inspected Bore Diameter"),
                SchedulerProvider,
                Translator,
                0.000001,
                double.MaxValue);
            BoreDiameterVm.SetDisplayUnits(fallbackUnit.Abbreviation);
            BoreDiameterVm.SetValueFormat(format.BaseFormatString, format.BasePrecision);
            BoreDepthVm = new TitledDoubleTextBoxVm(
                Translator.Translate("Inspected Bore Depth"),
                SchedulerProvider,
                Translator,
                0.000001,
                double.MaxValue);
            BoreDepthVm.SetDisplayUnits(fallbackUnit.Abbreviation);
            BoreDepthVm.SetValueFormat(format.BaseFormatString, format.BasePrecision);
            // Fills the diameter and depth boxes from the stored gauge profile, converted into the
            // user's unit.
            LoadGaugeProfile(fallbackUnit);

            this.WhenActivated(disposables =>
            {
                // The unit refresh and the run-counter baseline run inside the guard's
                // SuppressInvalidation wrapper.
                programGuard_.SuppressInvalidation(() =>
                {
                    activeLinearUnit_ = units_.GetUserUnit(UnitDetailType.Length);
                    // For example, if parameter 4799 reads 7 here, later results must carry a run
                    // or committed counter above 7 to be shown.
                    observedResultCounter_ = ReadResultParam(CommittedRunParam);
                    this.RaisePropertyChanged(nameof(ProbeSetupText));
                });

                // Edits to the work probe's settings count as input changes; without a probe this
                // stream never fires.
                IObservable<Unit> probeEdited = WorkProbeInstalled
                    ? probeController_.Probes.Watch(probeIndex_).Select(_ => Unit.Default)
                    : Observable.Never<Unit>();
                // A single stream for every change that affects validity, the fingerprint or the
                // setup text.
                IObservable<Unit> inputEdited = Observable.Merge(
                    CycleCountVm.UserInput.WhenAnyValue(input => input.Value).Select(_ => Unit.Default),
                    BoreDiameterVm.UserInput.WhenAnyValue(input => input.Value).Select(_ => Unit.Default),
                    BoreDepthVm.UserInput.WhenAnyValue(input => input.Value).Select(_ => Unit.Default),
                    probeEdited);
                inputEdited
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(ProbeSetupText)))
                    .DisposeWith(disposables);
                // Passes the same change stream to the guard along with this activation's
                // disposables.
                programGuard_.Activate(inputEdited, disposables);

                // Skip(1) drops the value WhenAnyValue emits on subscription, so only later
                // profile changes reload the boxes.
                gaugeSettings_
                    .WhenAnyValue(settings => settings.Profiles)
                    .Skip(1)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => LoadGaugeProfile(activeLinearUnit_))
                    .DisposeWith(disposables);

                programGuard_
                    .WhenAnyValue(guard => guard.InputsEnabled)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(InputsEnabled)))
                    .DisposeWith(disposables);
                programGuard_
                    .WhenAnyValue(guard => guard.GeneratedProgramIsCurrent)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(GeneratedProgramIsCurrent)))
                    .DisposeWith(disposables);

                // Progress and commit changes both trigger a result refresh, so the display
                // follows the run cycle by cycle.
                Observable.Merge(
                        paramProvider_.NumberedParameters.Watch(CompletedCyclesParam).Select(_ => Unit.Default),
                        paramProvider_.NumberedParameters.Watch(CommittedRunParam).Select(_ => Unit.Default))
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => PopulateResultsIfCurrentRun())
                    .DisposeWith(disposables);

                // CombineLatest emits only after every source has a value, so inputEdited is given
                // a starting value; each emission re-runs validation.
                var actionState = Observable.CombineLatest(
                        fileHandler_.EnabledObs,
                        this.WhenAnyValue(x => x.InputsEnabled),
                        this.WhenAnyValue(x => x.GeneratedProgramIsCurrent),
                        CycleCountVm.UserInput.WhenAnyValue(input => input.Value),
                        inputEdited.StartWith(Unit.Default),
                        (fileEnabled, inputsEnabled, generatedCurrent, cycles, _) => new
                        {
                            CanGenerate =
                                fileEnabled &&
                                inputsEnabled &&
                                !generatedCurrent &&
                                string.IsNullOrWhiteSpace(GetInputValidationMessage()) &&
                                cycles >= 1 &&
                                cycles <= MaximumCycleCount,
                            Status = GetGenerationStatusMessage(fileEnabled, inputsEnabled, generatedCurrent)
                        })
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Replay(1)
                    .RefCount();
                // The status line always reflects the latest state, including the empty string
                // when generation is allowed.
                actionState.Subscribe(state => { InputStatusText = state.Status; }).DisposeWith(disposables);
                GenerateProgram = ReactiveCommand.Create(
                        () => { GenerateProgramContent(); },
                        actionState.Select(state => state.CanGenerate))
                    .DisposeWith(disposables);
                // HasInputStatus is computed from InputStatusText, so it needs its own change
                // notification.
                this.WhenAnyValue(x => x.InputStatusText)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(HasInputStatus)))
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Validates again before building anything, so a failed check leaves the previous results
        /// and program text untouched.
        /// </summary>
        private void GenerateProgramContent()
        {
            InputStatusText = GetInputValidationMessage();
            ProbeConfig probe;
            if (!string.IsNullOrWhiteSpace(InputStatusText) || !TryGetProbeInActiveUnits(out probe)) { return; }

            // Earlier results are cleared before the new program is built.
            HasResult = false;
            ProgressText = string.Empty;
            LatestMeasurementsText = string.Empty;
            DimensionalAccuracyText = string.Empty;
            RepeatabilityText = string.Empty;

            // Factor from inches to the active unit; with millimetres active it is 25.4, so the
            // gauge's inch depth limit becomes millimetres.
            double inchesToActive = units_.GetUnitByAbbreviation("in").GetConversionTo(activeLinearUnit_);
            string format = ((IValueFormatProvider<UnitDetail>)units_).GetValueFormat(activeLinearUnit_).BaseFormatString;
            int cycles = CycleCountVm.UserInput.Value;
            double diameter = BoreDiameterVm.UserInput.Value;
            // The subroutine takes radii; an inspected diameter of 1.0 is passed as 0.5.
            double radius = diameter / 2.0;
            double depth = BoreDepthVm.UserInput.Value;
            double maxDepth = gauge_.MaxProbeDepthInch * inchesToActive;
            double probeRadius = probe.Diameter.Value / 2.0;

            var ngc = new System.Text.StringBuilder();
            ngc.AppendLine(FormattableString.Invariant($"(Work Probe Stress - {gauge_.Name})"));
            // Six contacts per cycle, so 100 cycles is noted as 600 contacts.
            ngc.AppendLine(FormattableString.Invariant($"(Cycles {cycles}; contacts {cycles * 6})"));
            ngc.AppendLine("(Diagnostic only - no work, tool, or probe offset writes)");
            WizardHelpers.AppendSingleUseProgramMarker(ngc);
            WizardHelpers.AppendWorkProbeDownRequirement(ngc);

            // G21 selects millimetres and G20 inches; any active unit other than "mm" produces
            // G20.
            ngc.AppendLine(activeLinearUnit_.Abbreviation == "mm" ? "G21" : "G20");
            ngc.AppendLine("G17 G80 G90 G40 G94");
            ngc.AppendLine(FormattableString.Invariant($"M106 P{attachmentNumber_} L2"));
            // Enable and disable codes are written only when they are positive.
            if (enableMCode_ > 0)
            {
                ngc.AppendLine(FormattableString.Invariant($"M{enableMCode_}"));
            }

            // Owned result area, reserved before motion.
            ngc.AppendLine(FormattableString.Invariant($"#{ResultStatusParam}={ResultStatusValid}"));
            ngc.AppendLine(FormattableString.Invariant($"#{ResultCommandParam}={StressProgramCommand}"));
            // Evaluated by the interpreter when the program runs, so the run number is one past
            // whatever was committed at that time.
            ngc.AppendLine(FormattableString.Invariant($"#{ResultRunParam}=[#{CommittedRunParam} + 1]"));
            ngc.AppendLine(FormattableString.Invariant($"#{ResultFlagParam}=0"));
            ngc.AppendLine(FormattableString.Invariant($"#{ResultCountParam}={ResultValueCount}"));
            // Clears every value slot after the completed-cycle counter, including
            // RequestedCyclesParam, so the requested count must be written after this loop.
            for (int i = 1; i < ResultValueCount; i++)
            {
                ngc.AppendLine(FormattableString.Invariant($"#{CompletedCyclesParam + i}=0"));
            }
            ngc.AppendLine(FormattableString.Invariant($"#{RequestedCyclesParam}={cycles}"));
            // The completed counter is reset last, once the rest of the area has been prepared.
            ngc.AppendLine(FormattableString.Invariant($"#{CompletedCyclesParam}=0"));

            // Arguments in order: cycle count, bore radius, bore depth, maximum probe depth,
            // stylus radius and probe index, written with invariant culture in the active unit's
            // format.
            ngc.AppendLine(
                string.Format(CultureInfo.InvariantCulture, "O<work_probe_stress> call [{0}]", cycles) +
                " [" + WizardHelpers.GetDoubleAsInvariantString(radius, format) + "]" +
                " [" + WizardHelpers.GetDoubleAsInvariantString(depth, format) + "]" +
                " [" + WizardHelpers.GetDoubleAsInvariantString(maxDepth, format) + "]" +
                " [" + WizardHelpers.GetDoubleAsInvariantString(probeRadius, format) + "]" +
                string.Format(CultureInfo.InvariantCulture, " [{0}]", probeIndex_));
            // Appends the commit step from WizardResultScratch for this command number and value
            // count.
            WizardResultScratch.AppendCommit(
                ngc,
                StressProgramCommand,
                "#<_value>",
                ResultValueCount);
            if (disableMCode_ > 0)
            {
                ngc.AppendLine(FormattableString.Invariant($"M{disableMCode_}"));
            }
            ngc.AppendLine("M2");

            string text = ngc.ToString();
            DebugProgramText = text;
            // The gauge profile is saved and the program is marked as generated only in the
            // callback that receives the created file's path.
            fileHandler_.Execute(new CreateNcFileCommand(text, "workprobestress", null, path =>
            {
                programGuard_.MarkGenerated(path);
                StoreGaugeProfile(activeLinearUnit_);
            }));
        }

        /// <summary>
        /// Converts each stored value from its own unit, so a stored 1.0 in bore shows as 25.4 when
        /// the display unit is millimetres.
        /// </summary>
        private void LoadGaugeProfile(UnitDetail displayUnit)
        {
            CalibrationGaugeProfile profile = gaugeSettings_.GetOrCreateProfile(gauge_, units_);
            BoreDiameterVm.SetValue(profile.BoreDiameter.Value * profile.BoreDiameter.Units.GetConversionTo(displayUnit));
            BoreDepthVm.SetValue(profile.BoreDepth.Value * profile.BoreDepth.Units.GetConversionTo(displayUnit));
        }

        /// <summary>
        /// Saves the values exactly as entered, tagged with the unit passed in, without any
        /// conversion.
        /// </summary>
        private void StoreGaugeProfile(UnitDetail enteredUnit)
        {
            gaugeSettings_.StoreProfile(
                gauge_.Name,
                new UnitizedValue<double>(enteredUnit, BoreDiameterVm.UserInput.Value),
                new UnitizedValue<double>(enteredUnit, BoreDepthVm.UserInput.Value));
        }

        /// <summary>
        /// Reads the result area and updates the display only when it holds this wizard's data from
        /// a run newer than the baseline.
        /// </summary>
        private void PopulateResultsIfCurrentRun()
        {
            // Values are rounded before comparison because parameters are stored as doubles.
            if ((int)Math.Round(ReadResultParam(ResultStatusParam)) != ResultStatusValid)
            {
                return;
            }
            if ((int)Math.Round(ReadResultParam(ResultCommandParam)) != StressProgramCommand)
            {
                return;
            }
            // A count below 22 means the area was not written with this layout, so nothing is
            // read.
            if ((int)Math.Round(ReadResultParam(ResultCountParam)) < ResultValueCount)
            {
                return;
            }

            double atmosphericCounter = ReadResultParam(CommittedRunParam);
            double programCounter = ReadResultParam(ResultRunParam);
            // With a baseline of 7, a running program that has written run 8 passes here even
            // before it commits, so live progress appears.
            if (programCounter <= observedResultCounter_ && atmosphericCounter <= observedResultCounter_) { return; }
            // The baseline advances only with the committed counter, so a run stays visible until
            // a newer one commits.
            if (atmosphericCounter > observedResultCounter_) { observedResultCounter_ = atmosphericCounter; }

            int completed = (int)Math.Round(ReadResultParam(CompletedCyclesParam));
            int requested = (int)Math.Round(ReadResultParam(RequestedCyclesParam));
            // A zero requested count, which is also what a missing parameter reads as, shows
            // nothing.
            if (requested <= 0) { return; }

            // Fixed addresses inside the cleared area from 4707 to 4726, read into the named
            // locals below.
            double xSpan = ReadResultParam(4707);
            double ySpan = ReadResultParam(4708);
            double depthSpan = ReadResultParam(4709);
            double bottomZ = ReadResultParam(4713);
            double topZ = ReadResultParam(4714);
            double maxX = ReadResultParam(4710);
            double maxY = ReadResultParam(4711);
            double maxZ = ReadResultParam(4712);
            double xRange = ReadResultParam(4715);
            double yRange = ReadResultParam(4716);
            double depthRange = ReadResultParam(4717);
            double maxPosX = ReadResultParam(4718);
            double maxNegX = ReadResultParam(4719);
            double maxPosY = ReadResultParam(4720);
            double maxNegY = ReadResultParam(4721);
            double minimumZ = ReadResultParam(4722);
            double maximumZ = ReadResultParam(4723);
            double biasX = ReadResultParam(4724);
            double biasY = ReadResultParam(4725);
            double biasZ = ReadResultParam(4726);
            string unit = activeLinearUnit_.Abbreviation;

            HasResult = true;
            // For example "40 / 100 cycles   (240 contacts)".
            ProgressText = FormattableString.Invariant($"{completed} / {requested} cycles   ({completed * 6} contacts)");
            LatestMeasurementsText =
                FormattableString.Invariant($"X span {xSpan:0.0000}   Y span {ySpan:0.0000}   Depth {depthSpan:0.0000} {unit}\r\n") +
                FormattableString.Invariant($"Bottom Z {bottomZ:0.0000}   Top Z {topZ:0.0000} {unit}");
            // The three-section format prints positive bias with a leading plus, negative bias
            // with a minus and zero with no sign.
            DimensionalAccuracyText = string.Join(
                "\r\n",
                FormattableString.Invariant($"Maximum absolute error: X {maxX:0.0000}   Y {maxY:0.0000}   Depth {maxZ:0.0000} {unit}"),
                FormattableString.Invariant($"Mean signed bias: X {biasX:+0.0000;-0.0000;0.0000}   Y {biasY:+0.0000;-0.0000;0.0000}   Depth {biasZ:+0.0000;-0.0000;0.0000} {unit}"));
            RepeatabilityText = string.Join(
                "\r\n",
                FormattableString.Invariant($"Dimensions: X {xRange:0.0000}   Y {yRange:0.0000}   Depth {depthRange:0.0000} {unit}"),
                FormattableString.Invariant($"Contacts: X+ {maxPosX:0.0000}   X- {maxNegX:0.0000}   Y+ {maxPosY:0.0000}   Y- {maxNegY:0.0000} {unit}"),
                FormattableString.Invariant($"Z surfaces: Bottom {minimumZ:0.0000}   Top {maximumZ:0.0000} {unit}"));
        }

        /// <summary>
        /// Checks run in order and the first failure is returned; an empty string means the inputs
        /// allow generation.
        /// </summary>
        private string GetInputValidationMessage()
        {
            if (!WorkProbeInstalled) { return Translator.Translate("Work probe not configured."); }
            if (!AttachmentResolved) { return Translator.Translate("Work probe attachment not configured."); }
            if (CycleCountVm.UserInput.Value < 1 || CycleCountVm.UserInput.Value > MaximumCycleCount)
            {
                return FormattableString.Invariant($"Cycle count must be between 1 and {MaximumCycleCount}.");
            }
            if (BoreDiameterVm.UserInput.Value <= 0)
            {
                return Translator.Translate("Inspected bore diameter must be greater than zero.");
            }
            if (BoreDepthVm.UserInput.Value <= 0)
            {
                return Translator.Translate("Inspected bore depth must be greater than zero.");
            }

            ProbeConfig probe;
            // Probe values are converted to the active unit so they compare directly with the
            // entered bore dimensions.
            if (!TryGetProbeInActiveUnits(out probe)) { return Translator.Translate("Work probe settings unavailable."); }
            if (probe.Diameter.Value <= 0)
            {
                return Translator.Translate("Probe diameter is not configured.");
            }
            if (probe.HighFeed.Value <= 0 || probe.LowFeed.Value <= 0)
            {
                return Translator.Translate("Work probe search and latch feed rates must be greater than zero.");
            }

            double inchesToActive = units_.GetUnitByAbbreviation("in").GetConversionTo(activeLinearUnit_);
            double probeRadius = probe.Diameter.Value / 2.0;
            double boreRadius = BoreDiameterVm.UserInput.Value / 2.0;
            // A 0.05 in margin in active units; with a 2 mm stylus, the bore radius must exceed 1
            // + 1.27 = 2.27 mm.
            double travelClearance = 0.05 * inchesToActive;
            // Same example: required depth is 2 × 1 + 1.27 = 3.27 mm, which must be below the bore
            // depth and within the gauge's maximum probe depth.
            double requiredDepth = 2.0 * probeRadius + travelClearance;
            if (probeRadius + travelClearance >= boreRadius)
            {
                return Translator.Translate("Insufficient stylus clearance in gauge bore.");
            }
            if (requiredDepth >= BoreDepthVm.UserInput.Value ||
                requiredDepth > gauge_.MaxProbeDepthInch * inchesToActive)
            {
                return Translator.Translate("Insufficient gauge depth for this stylus.");
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns false when there is no probe, no active unit or no entry at the probe index,
        /// otherwise a copy converted to the active length unit and the user's angle unit.
        /// </summary>
        private bool TryGetProbeInActiveUnits(out ProbeConfig probe)
        {
            probe = null;
            if (!WorkProbeInstalled || activeLinearUnit_ == null) { return false; }
            DynamicData.Kernel.Optional<ProbeConfig> found = probeController_.Probes.Lookup(probeIndex_);
            if (!found.HasValue) { return false; }
            probe = found.Value.GetInNewUnits(activeLinearUnit_, units_.GetUserUnit(UnitDetailType.Angle));
            return true;
        }

        private string BuildProbeSetupText()
        {
            return FormattableString.Invariant($"Gauge: {gauge_.Name}   Six contacts per cycle");
        }

        /// <summary>
        /// Any change to unit, cycle count, bore size, probe index, attachment, stylus diameter,
        /// feeds or dwell changes this string; a missing probe leaves those fields empty.
        /// </summary>
        private string BuildCurrentFingerprint()
        {
            ProbeConfig probe;
            TryGetProbeInActiveUnits(out probe);
            // The "R" round-trip format and invariant culture keep the string identical for equal
            // values whatever the machine's locale.
            return string.Create(CultureInfo.InvariantCulture,
                $"{activeLinearUnit_?.Abbreviation}|{CycleCountVm.UserInput.Value}|" +
                $"{BoreDiameterVm.UserInput.Value:R}|{BoreDepthVm.UserInput.Value:R}|" +
                $"{probeIndex_}|{attachmentNumber_}|{probe?.Diameter.Value:R}|" +
                $"{probe?.HighFeed.Value:R}|{probe?.LowFeed.Value:R}|" +
                $"{probe?.RetryDwellTimeSeconds.Value:R}");
        }

        /// <summary>
        /// Input errors come first, then a running program, then an unavailable file handler, then
        /// the ready message for a current program.
        /// </summary>
        private string GetGenerationStatusMessage(bool fileEnabled, bool inputsEnabled, bool generatedCurrent)
        {
            string inputMessage = GetInputValidationMessage();
            if (!string.IsNullOrWhiteSpace(inputMessage)) { return inputMessage; }
            if (!inputsEnabled) { return Translator.Translate("Stop the program before generating."); }
            if (!fileEnabled) { return Translator.Translate("Program generation unavailable."); }
            if (generatedCurrent) { return Translator.Translate("Program generated and ready to run."); }
            return string.Empty;
        }

        /// <summary>
        /// A missing parameter reads as 0.0, which fails the status check and yields zero requested
        /// cycles.
        /// </summary>
        private double ReadResultParam(int address)
        {
            return paramProvider_.NumberedParameters.Lookup(address).HasValue
                ? paramProvider_.NumberedParameters.Lookup(address).Value.Value
                : 0.0;
        }

        /// <summary>
        /// Sends a lock command with this wizard as the owner; UnlockKeys sends the matching
        /// release.
        /// </summary>
        public void LockKeys() { keyLocker_.Execute(new LockKeysCommand(this, true)); }
        public void UnlockKeys() { keyLocker_.Execute(new LockKeysCommand(this, false)); }
    }
}
