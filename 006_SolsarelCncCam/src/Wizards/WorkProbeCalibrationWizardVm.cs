/*
 * Drives a wizard that calibrates the machine's work probe against a reference bore gauge: the
 * user captures or types a reference position, saves it to the calibration work offset, and
 * generates a one-shot G-code program that calls the calibration subroutine. When the machine
 * reports a new result through numbered parameters, the view model shows pass or fail text and
 * saves the measured directional radii back into the probe's configuration. A program guard
 * receives a fingerprint of every input, and its input-enabled and program-current flags are
 * re-raised as this view model's own properties. Measure, set-reference and generate commands
 * exist only after activation, because they are built inside WhenActivated.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;

using DynamicData;

using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;

using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards {
    public class WorkProbeCalibrationWizardVm : VmBase, IGeneratedProgramWizardVm {
        /// <summary>
        /// Work offset slot written by SetReferenceOrigin; it pairs with CalWorkOffsetCode, since
        /// G59.3 selects the ninth work coordinate system.
        /// </summary>
        private const int CalWorkOffsetIndex = 9;
        private const string CalWorkOffsetCode = "G59.3";
        /// <summary>
        /// Modal reset emitted before the offset is selected: XY plane, no canned cycle, absolute
        /// distances, no cutter compensation, units-per-minute feed.
        /// </summary>
        private const string ModalGuard = "G17 G80 G90 G40 G94";
        /// <summary>
        /// Fallback seed for the stylus field when the configured probe has no positive diameter;
        /// GetSeedDiameter converts it into the user's linear unit.
        /// </summary>
        private const double DefaultStylusDiameterMm = 8.0;

        private readonly IUnitDetailProvider units_;
        private readonly CalibrationGaugeSettings gaugeSettings_;
        private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
        private readonly IWorkOffsetController workOffsetController_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private readonly IPositionProvider positionProvider_;
        private readonly INcParameterProvider paramProvider_;
        private readonly ProbeOffsetController probeController_;
        private readonly CalibrationGauge gauge_ = CalibrationGauge.Default;
        private readonly GeneratedWizardProgramGuard programGuard_;

        /// <summary>
        /// Probe slot found at construction; it is used to look up and replace the probe
        /// configuration and is passed to the subroutine.
        /// </summary>
        private readonly int probeIndex_;
        /// <summary>
        /// Set to -1 when no work probe is installed, which makes AttachmentResolved false.
        /// </summary>
        private readonly int attachmentNumber_;
        private readonly int toolNumber_;
        /// <summary>
        /// Zero when no probe is installed; GenerateProgramContent emits these M-codes only when
        /// they are positive.
        /// </summary>
        private readonly int enableMCode_;
        private readonly int disableMCode_;

        /// <summary>
        /// Last value seen in parameter 4799; a result is shown only when that parameter rises
        /// above this, so values present before activation are ignored.
        /// </summary>
        private double observedResultCounter_;

        /// <summary>
        /// Every injected service except schedulerProvider, translator, ncWorkspace and
        /// autoController is null-checked here. The guard is created before any input view model,
        /// and it gets BuildCurrentFingerprint as a delegate, so the fingerprint is only read
        /// later, once those view models exist.
        /// </summary>
        public WorkProbeCalibrationWizardVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator,
                                            IUnitDetailProvider units,
                                            CalibrationGaugeSettings gaugeSettings,
                                            ICommandHandler<CreateNcFileCommand> fileHandler,
                                            IPositionProvider positionProvider,
                                            IWorkOffsetController workOffsetController,
                                            ProbeOffsetController probeController,
                                            ICommandHandler<LockKeysCommand> keyLocker,
                                            EditingVmCommonServices editingServices,
                                            INcParameterProvider paramProvider,
                                            MachineNcProgramWorkspace ncWorkspace,
                                            IAutoController autoController)
                : base(schedulerProvider, translator) {
            this.units_ = units ?? throw new ArgumentNullException(nameof(units));
            this.gaugeSettings_ = gaugeSettings ?? throw new ArgumentNullException(nameof(gaugeSettings));
            this.fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));
            this.workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            this.paramProvider_ = paramProvider ?? throw new ArgumentNullException(nameof(paramProvider));
            this.keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            this.positionProvider_ = positionProvider ?? throw new ArgumentNullException(nameof(positionProvider));
            this.probeController_ = probeController ?? throw new ArgumentNullException(nameof(probeController));
            this.programGuard_ = new GeneratedWizardProgramGuard(
                SchedulerProvider, Translator, ncWorkspace, autoController,
                BuildCurrentFingerprint,
                text => ProgramStatusText = text);
            this.Title = Translator.Translate("Work Probe Calibration");

            // Discover the single eligible work probe and resolve its assignments.
            this.WorkProbeInstalled = probeController.TryGetProbeByRole(ProbeRole.WorkProbe, out this.probeIndex_, out var probeDef);
            // All four probe assignments come from probeDef only when the lookup succeeded;
            // otherwise the -1 and 0 sentinels apply.
            this.attachmentNumber_ = this.WorkProbeInstalled ? probeDef.AttachmentNumber : -1;
            this.toolNumber_ = this.WorkProbeInstalled ? probeDef.ToolNumber : -1;
            this.enableMCode_ = this.WorkProbeInstalled ? probeDef.EnableMCode : 0;
            this.disableMCode_ = this.WorkProbeInstalled ? probeDef.DisableMCode : 0;

            // The name is kept, but this holds the user's linear unit, which may be millimetres;
            // the reference starts as an all-zero position in the user units.
            var inchUnit = units_.GetUserUnit(UnitDetailType.Linear);
            var rotationalUnit = units_.GetUserUnit(UnitDetailType.Rotational);
            var refVm = new UnitizedPositionVm(editingServices ?? throw new ArgumentNullException(nameof(editingServices)));
            refVm.Title = Translator.Translate("Reference Position");
            refVm.AssignModel(new UnitizedPosition(inchUnit, rotationalUnit, new Position()));
            this.ReferencePositionVm = refVm;

            var gaugeUnit = units_.GetUserUnit(UnitDetailType.Linear);
            var fmt = units_.GetValueFormat(gaugeUnit);
            // All three numeric fields share the same bounds, from 0.000001 up to double.MaxValue,
            // and use the display format of the user's linear unit.
            StylusDiameterVm = new TitledDoubleTextBoxVm(Translator.Translate("Stylus Diameter"), SchedulerProvider, Translator, 0.000001, double.MaxValue);
            StylusDiameterVm.SetDisplayUnits(gaugeUnit.Abbreviation);
            StylusDiameterVm.SetValueFormat(fmt.BaseFormatString, fmt.BasePrecision);
            // Seeds the stylus field from the configured probe or from the 8 mm default; the bore
            // fields are filled from the stored gauge profile just below.
            StylusDiameterVm.SetValue(GetSeedDiameter(positionProvider, probeController, gaugeUnit));

            BoreDiameterVm = new TitledDoubleTextBoxVm(Translator.Translate("Bore Diameter"), SchedulerProvider, Translator, 0.000001, double.MaxValue);
            BoreDiameterVm.SetDisplayUnits(gaugeUnit.Abbreviation);
            BoreDiameterVm.SetValueFormat(fmt.BaseFormatString, fmt.BasePrecision);

            BoreDepthVm = new TitledDoubleTextBoxVm(Translator.Translate("Bore Depth"), SchedulerProvider, Translator, 0.000001, double.MaxValue);
            BoreDepthVm.SetDisplayUnits(gaugeUnit.Abbreviation);
            BoreDepthVm.SetValueFormat(fmt.BaseFormatString, fmt.BasePrecision);
            // Fills bore diameter and depth from the stored profile, converted into the display
            // unit.
            LoadGaugeProfile(gaugeUnit);

            this.WhenActivated(disposables => {
                // The reference position view model is activated and deactivated together with
                // this one, through the disposables.
                ReferencePositionVm.Activator.Activate();
                Disposable.Create(() => ReferencePositionVm.Activator.Deactivate(false)).DisposeWith(disposables);

                // Priming the reference from the saved offset and taking the counter baseline
                // happen before the guard is subscribed to inputs, and inside
                // SuppressInvalidation.
                programGuard_.SuppressInvalidation(() => {
                    PrimeReferenceFromCalOffset();
                    observedResultCounter_ = ReadResultParam(4799);
                });

                // Each change of parameter 4799 triggers a result check on the dispatcher; the
                // check itself decides whether the run is new.
                paramProvider_.NumberedParameters.Watch(4799)
                              .ObserveOn(SchedulerProvider.Dispatcher)
                              .Subscribe(_ => PopulateResultsIfCurrentRun())
                              .DisposeWith(disposables);

                // Any change to the reference model, to the three numeric inputs or to
                // CornerMeasured produces a Unit tick for the guard.
                var inputsObs = Observable.Merge(
                    this.WhenAnyValue(x => x.ReferencePositionVm.Model).Select(_ => Unit.Default),
                    StylusDiameterVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    BoreDiameterVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    BoreDepthVm.UserInput.WhenAnyValue(x => x.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.CornerMeasured).Select(_ => Unit.Default));

                this.programGuard_.Activate(inputsObs, disposables);

                // Skip(1) drops the value WhenAnyValue emits on subscribe, since the constructor
                // has already loaded the profile; later profile changes reload the bore fields.
                gaugeSettings_.WhenAnyValue(x => x.Profiles)
                              .Skip(1)
                              .ObserveOn(SchedulerProvider.Dispatcher)
                              .Subscribe(_ => LoadGaugeProfile(units_.GetUserUnit(UnitDetailType.Linear)))
                              .DisposeWith(disposables);

                // InputsEnabled and GeneratedProgramIsCurrent are computed from the guard, so
                // their changes must be re-raised here, both for bindings and for the WhenAnyValue
                // sources used in the command conditions below.
                this.programGuard_
                    .WhenAnyValue(x => x.InputsEnabled)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(InputsEnabled)))
                    .DisposeWith(disposables);
                this.programGuard_
                    .WhenAnyValue(x => x.GeneratedProgramIsCurrent)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(GeneratedProgramIsCurrent)))
                    .DisposeWith(disposables);

                // A constant flag: installation is decided once at construction.
                var workProbeFlag = Observable.Return(this.WorkProbeInstalled);
                var measureEnabled = Observable
                    .CombineLatest(workProbeFlag, this.WhenAnyValue(x => x.InputsEnabled),
                                   (installed, inputsEnabled) => installed && inputsEnabled)
                    .ObserveOn(SchedulerProvider.Dispatcher);

                // Capturing and setting the reference both need an installed probe and enabled
                // inputs.
                this.MeasurePosition = ReactiveCommand.Create(CapturePosition, measureEnabled)
                                                      .DisposeWith(disposables);
                this.SetReference = ReactiveCommand.Create(SetReferenceOrigin, measureEnabled)
                                                   .DisposeWith(disposables);

                // Generation needs a stored corner, an enabled file handler, enabled inputs, no
                // current generated program, and positive stylus and bore values.
                // AttachmentResolved is read inside the lambda rather than observed; it cannot
                // change, because its fields are readonly.
                var generateEnabled = Observable.CombineLatest(
                                                    this.WhenAnyValue(x => x.CornerMeasured),
                                                    fileHandler_.EnabledObs,
                                                    this.WhenAnyValue(x => x.InputsEnabled),
                                                    this.WhenAnyValue(x => x.GeneratedProgramIsCurrent),
                                                    StylusDiameterVm.UserInput.WhenAnyValue(x => x.Value),
                                                    BoreDiameterVm.UserInput.WhenAnyValue(x => x.Value),
                                                    BoreDepthVm.UserInput.WhenAnyValue(x => x.Value),
                                                    (measured, fileEn, inputsEnabled, generatedCurrent, stylusDiameter, boreDiameter, boreDepth) =>
                                                        measured && fileEn && inputsEnabled && !generatedCurrent
                                                        && AttachmentResolved
                                                        && stylusDiameter > 0 && boreDiameter > 0 && boreDepth > 0)
                                                .ObserveOn(SchedulerProvider.Dispatcher);

                // GenerateProgramContent checks the attachment and the values again, so a direct
                // Execute with bad values writes nothing.
                this.GenerateProgram = ReactiveCommand.Create(GenerateProgramContent, generateEnabled)
                                                      .DisposeWith(disposables);

                // HasProgramStatus is derived from ProgramStatusText, so it is re-raised whenever
                // the text changes.
                this.WhenAnyValue(x => x.ProgramStatusText)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(HasProgramStatus)))
                    .DisposeWith(disposables);
            });
        }

        public bool WorkProbeInstalled { get; }

        /// <summary>
        /// False when no probe is installed, or when the probe definition carries a negative
        /// attachment or tool number.
        /// </summary>
        public bool AttachmentResolved => WorkProbeInstalled && attachmentNumber_ >= 0 && toolNumber_ >= 0;

        public string GaugeName => gauge_.Name;

        public TitledDoubleTextBoxVm StylusDiameterVm { get; }

        public TitledDoubleTextBoxVm BoreDiameterVm { get; }

        public TitledDoubleTextBoxVm BoreDepthVm { get; }

        /// <summary>
        /// Set only by SetReferenceOrigin; it gates generation and is part of the fingerprint.
        /// </summary>
        private bool cornerMeasured_;
        public bool CornerMeasured {
            get => cornerMeasured_;
            private set => this.RaiseAndSetIfChanged(ref cornerMeasured_, value);
        }

        private bool programGenerated_;
        public bool ProgramGenerated {
            get => programGenerated_;
            private set => this.RaiseAndSetIfChanged(ref programGenerated_, value);
        }

        /// <summary>
        /// Holds the last generated program text, assigned before the file command is executed.
        /// </summary>
        private string debugProgramText_ = string.Empty;
        public string DebugProgramText {
            get => debugProgramText_;
            private set => this.RaiseAndSetIfChanged(ref debugProgramText_, value);
        }

        public UnitizedPositionVm ReferencePositionVm { get; }

        public string ResultsTitle => Translator.Translate("Results");

        private bool hasResult_;
        public bool HasResult {
            get => hasResult_;
            private set => this.RaiseAndSetIfChanged(ref hasResult_, value);
        }

        private string resultStatus_ = string.Empty;
        public string ResultStatus {
            get => resultStatus_;
            private set => this.RaiseAndSetIfChanged(ref resultStatus_, value);
        }

        private bool resultIsError_;
        public bool ResultIsError {
            get => resultIsError_;
            private set => this.RaiseAndSetIfChanged(ref resultIsError_, value);
        }

        private string resultOffsetText_ = string.Empty;
        public string ResultOffsetText {
            get => resultOffsetText_;
            private set => this.RaiseAndSetIfChanged(ref resultOffsetText_, value);
        }

        private string resultRadiiText_ = string.Empty;
        public string ResultRadiiText {
            get => resultRadiiText_;
            private set => this.RaiseAndSetIfChanged(ref resultRadiiText_, value);
        }

        private string resultDepthText_ = string.Empty;
        public string ResultDepthText {
            get => resultDepthText_;
            private set => this.RaiseAndSetIfChanged(ref resultDepthText_, value);
        }

        public string MeasureTitle => Translator.Translate("Measure");
        public string SetReferenceTitle => Translator.Translate("Set as Work Origin");
        public string GenerateTitle => Translator.Translate("Generate");

        public string GeneratedNgcTitle => Translator.Translate("Generated Program");

        private string programStatusText_ = string.Empty;
        public string ProgramStatusText {
            get => programStatusText_;
            private set => this.RaiseAndSetIfChanged(ref programStatusText_, value);
        }

        public bool HasProgramStatus => !string.IsNullOrWhiteSpace(ProgramStatusText);

        /// <summary>
        /// Falls back to true and false respectively when the guard is null.
        /// </summary>
        public bool InputsEnabled => programGuard_?.InputsEnabled ?? true;

        public bool GeneratedProgramIsCurrent => programGuard_?.GeneratedProgramIsCurrent ?? false;

        public ReactiveCommand<Unit, Unit> MeasurePosition { get; private set; }
        public ReactiveCommand<Unit, Unit> SetReference { get; private set; }
        public ReactiveCommand<Unit, Unit> GenerateProgram { get; private set; }

        /// <summary>
        /// Fills the reference from the stored calibration offset only when the reference is still
        /// unset or all zero, so a position already entered is never overwritten. A missing offset,
        /// or one that is all zero after conversion, leaves the reference as it is.
        /// </summary>
        private void PrimeReferenceFromCalOffset() {
            if (!IsReferenceZero()) {
                return;
            }
            var offset = workOffsetController_.GetIndexedOffset(CalWorkOffsetIndex);
            if (offset?.Offset == null) {
                return;
            }

            var inchUnit = units_.GetUserUnit(UnitDetailType.Linear);
            var rotationalUnit = units_.GetUserUnit(UnitDetailType.Rotational);
            // Converts the offset into the user's linear and rotational units before comparing and
            // assigning.
            var converted = offset.Offset.GetInNewUnits(inchUnit, rotationalUnit);
            var position = converted.Position;
            if (position.ValueEquals(new Position())) {
                return;
            }

            ReferencePositionVm.AssignModel(converted);
        }

        /// <summary>
        /// A null model counts as zero, so priming proceeds for it.
        /// </summary>
        private bool IsReferenceZero() {
            if (ReferencePositionVm.Model == null) {
                return true;
            }
            var pos = ReferencePositionVm.Model.Position;
            return pos.ValueEquals(new Position());
        }

        /// <summary>
        /// Four gates apply before any result is shown. Parameter 4799 must exceed the stored
        /// baseline, and the baseline advances even if a later gate rejects, so that run is not
        /// checked again. Parameters 4700 and 4701 must round to 1, and 4704 must round to at least
        /// 10. For example, with a baseline of 3, a reading of 4 passes the first gate; a second
        /// event still reading 4 is ignored.
        /// </summary>
        private void PopulateResultsIfCurrentRun() {
            var counter = ReadResultParam(4799);
            if (counter <= observedResultCounter_) {
                return;
            }
            observedResultCounter_ = counter;

            if ((int)Math.Round(ReadResultParam(4700)) != 1) {
                return;
            }
            if ((int)Math.Round(ReadResultParam(4701)) != 1) {
                return;
            }
            if ((int)Math.Round(ReadResultParam(4704)) < 10) {
                return;
            }

            PopulateResults();
        }

        /// <summary>
        /// Parameter 4703 is rounded to a return code. Codes 0 and 3 count as valid, and only then
        /// are the detailed texts filled and the probe configuration overwritten. Codes 1, 2 and 4
        /// get translated failure messages; any other value shows its number untranslated and is
        /// treated as an error.
        /// </summary>
        private void PopulateResults() {
            var rc = (int)Math.Round(ReadResultParam(4703));
            HasResult = true;

            bool resultsValid = rc == 0 || rc == 3;
            switch (rc) {
                case 0:
                    ResultStatus = Translator.Translate("Pass");
                    ResultIsError = false;
                    break;
                case 1:
                    ResultStatus = Translator.Translate("Failed - XY did not converge");
                    ResultIsError = true;
                    break;
                case 2:
                    ResultStatus = Translator.Translate("Failed - Z probe spread too large");
                    ResultIsError = true;
                    break;
                case 3:
                    ResultStatus = Translator.Translate("Pass - Z radius corrected");
                    ResultIsError = false;
                    break;
                case 4:
                    ResultStatus = Translator.Translate("Failed - probe radius out of range");
                    ResultIsError = true;
                    break;
                default:
                    ResultStatus = FormattableString.Invariant($"Return code {rc}");
                    ResultIsError = true;
                    break;
            }

            // A failing run clears the previous detail texts, so stale numbers are not shown
            // beside a failure status.
            if (!resultsValid) {
                ResultOffsetText = string.Empty;
                ResultRadiiText = string.Empty;
                ResultDepthText = string.Empty;
                return;
            }

            // Center, the four directional radii, the top and base heights and the Z radius come
            // from consecutive parameters 4705 through 4714.
            var cx = ReadResultParam(4705);
            var cy = ReadResultParam(4706);
            var cz = ReadResultParam(4707);
            var xPlus = ReadResultParam(4708);
            var xMinus = ReadResultParam(4709);
            var yPlus = ReadResultParam(4710);
            var yMinus = ReadResultParam(4711);
            var topZ = ReadResultParam(4712);
            var baseZ = ReadResultParam(4713);
            var zUpper = ReadResultParam(4714);


            var resultUnit = units_.GetUserUnit(UnitDetailType.Linear);
            var unitAbbr = resultUnit.Abbreviation;
            // Each radius is compared with half the entered stylus diameter: with a 6.0 diameter,
            // an X+ of 3.0020 shows as 3.0020 (+0.0020).
            var enteredRadius = StylusDiameterVm.UserInput.Value / 2.0;
            // Depth is base minus top, so with base 2.0000 and top 1.2500 the text reads 0.7500
            // next to the entered gauge depth.
            var measuredDepth = baseZ - topZ;

            ResultOffsetText = FormattableString.Invariant(
                $"X {cx:0.0000}   Y {cy:0.0000}   Z {cz:0.0000} {unitAbbr}");
            // The two-section format puts an explicit sign on each deviation; zero uses the first
            // section and prints as +0.0000.
            ResultRadiiText = string.Create(System.Globalization.CultureInfo.InvariantCulture,
                $"X+ {xPlus:0.0000} ({xPlus - enteredRadius:+0.0000;-0.0000})   " +
                $"X- {xMinus:0.0000} ({xMinus - enteredRadius:+0.0000;-0.0000})   " +
                $"Y+ {yPlus:0.0000} ({yPlus - enteredRadius:+0.0000;-0.0000})   " +
                $"Y- {yMinus:0.0000} ({yMinus - enteredRadius:+0.0000;-0.0000})   " +
                $"Z {zUpper:0.0000} ({zUpper - enteredRadius:+0.0000;-0.0000})");
            ResultDepthText = string.Create(System.Globalization.CultureInfo.InvariantCulture,
                $"Bore depth {measuredDepth:0.0000} {unitAbbr}" +
                $"   (gauge {BoreDepthVm.UserInput.Value:0.0000})");

            // The displayed values are also written into the probe configuration.
            SaveProbeCalibrationResult(resultUnit, xPlus, xMinus, yPlus, yMinus, zUpper);
        }

        /// <summary>
        /// Returns without writing when the probe slot is no longer present. The existing
        /// configuration is first converted into the result units, so the new radii and the copied
        /// fields share one unit. X, Y and Z take the plus-direction and Z radii, while U and V
        /// take the minus-direction radii; axes beyond those are copied unchanged from the existing
        /// position.
        /// </summary>
        private void SaveProbeCalibrationResult(UnitDetail resultUnit, double xPlusRadius, double xMinusRadius,
                                                double yPlusRadius, double yMinusRadius, double zRadius) {
            var existing = probeController_.Probes.Lookup(probeIndex_);
            if (!existing.HasValue) {
                return;
            }

            var programUnit = units_.GetUserUnit(UnitDetailType.Rotational);
            var converted = existing.Value.GetInNewUnits(resultUnit, programUnit);
            var convertedPosition = converted.Offset.Value.Position;
            // The copy constructor keeps all axes of the existing position; only the five named
            // axes are replaced.
            var newPosition = new Position(convertedPosition) {
                X = xPlusRadius,
                Y = yPlusRadius,
                Z = zRadius,
                U = xMinusRadius,
                V = yMinusRadius
            };

            // Every field except the position and the diameter is copied from the converted
            // configuration; the diameter becomes the value currently typed in the stylus field.
            var replaced = new ProbeConfig(
                converted.Index.Value,
                converted.Description.Value,
                new UnitizedPosition(resultUnit, programUnit, newPosition),
                converted.HighFeed.Value,
                converted.LowFeed.Value,
                converted.RetryDwellTimeSeconds.Value,
                StylusDiameterVm.UserInput.Value,
                converted.Overtravel.Value);

            probeController_.Execute(new MachineProbeSettingCommand(replaced));
        }

        /// <summary>
        /// A missing parameter reads as 0.0, which fails the counter, flag and return-code checks
        /// above only where 0 is not an accepted value; for the return code, 0 means pass.
        /// </summary>
        private double ReadResultParam(int address) {
            var optional = paramProvider_.NumberedParameters.Lookup(address);
            return optional.HasValue ? optional.Value.Value : 0.0;
        }

        /// <summary>
        /// Reads the machine position in machine units and scales its linear and angular parts
        /// separately into the user units. For example, a 25.4 mm machine value becomes 1.0 when
        /// the user unit is inches.
        /// </summary>
        private void CapturePosition() {
            var inchUnit = units_.GetUserUnit(UnitDetailType.Linear);
            var rotationalUnit = units_.GetUserUnit(UnitDetailType.Rotational);
            var linearConversion = positionProvider_.MachineLinearUnit.GetConversionTo(inchUnit);
            var angularConversion = positionProvider_.MachineAngularUnit.GetConversionTo(rotationalUnit);

            var raw = positionProvider_.AbsolutePosition.MachinePosition;
            var scaled = raw.GetScaled(linearConversion, angularConversion);
            ReferencePositionVm.AssignModel(new UnitizedPosition(inchUnit, rotationalUnit, scaled));
        }

        /// <summary>
        /// Writes the reference into work offset 9 for X, Y and Z only, then marks the corner as
        /// measured, which is part of the generate condition and of the fingerprint.
        /// </summary>
        private void SetReferenceOrigin() {
            workOffsetController_.Execute(new MachineWorkOffsetCommand(
                CalWorkOffsetIndex,
                AxisPresenceFlags.X | AxisPresenceFlags.Y | AxisPresenceFlags.Z,
                -1, ReferencePositionVm.Model));
            CornerMeasured = true;
        }

        /// <summary>
        /// Clears the status and previous result, then writes the program in the user's linear
        /// unit. Gauge positions stored in inches are converted: a 1.5 in bore center becomes 38.1
        /// when the unit is mm. The bore depth is used as typed, since the field already shows the
        /// user's linear unit.
        /// </summary>
        private void GenerateProgramContent() {
            if (!AttachmentResolved || StylusDiameterVm.UserInput.Value <= 0
                || BoreDiameterVm.UserInput.Value <= 0 || BoreDepthVm.UserInput.Value <= 0) {
                return;
            }

            ProgramStatusText = string.Empty;
            HasResult = false;

            var progUnit = units_.GetUserUnit(UnitDetailType.Linear);
            var fmtStr = units_.GetValueFormat(progUnit).BaseFormatString;
            var radius = StylusDiameterVm.UserInput.Value / 2.0;
            var boreRadius = BoreDiameterVm.UserInput.Value / 2.0;
            var cx = gauge_.BoreCenterXInch * units_.GetUnitByAbbreviation("in").GetConversionTo(progUnit);
            var cy = gauge_.BoreCenterYInch * units_.GetUnitByAbbreviation("in").GetConversionTo(progUnit);
            var boreDepth = BoreDepthVm.UserInput.Value;
            var topZ = gauge_.StepToTopHeightInch * units_.GetUnitByAbbreviation("in").GetConversionTo(progUnit);

            var sb = new StringBuilder();
            sb.AppendLine(FormattableString.Invariant($"(Work Probe Calibration - {gauge_.Name})"));
            // Marker and probe-down lines come from shared helpers and precede the units and modal
            // setup.
            WizardHelpers.AppendSingleUseProgramMarker(sb);
            WizardHelpers.AppendWorkProbeDownRequirement(sb);
            // Any unit whose abbreviation is not exactly "mm" selects G20, inches.
            sb.AppendLine(progUnit.Abbreviation == "mm" ? "G21" : "G20");
            sb.AppendLine(ModalGuard);
            sb.AppendLine(CalWorkOffsetCode);
            // Cancels tool length compensation before the Z moves.
            sb.AppendLine("G49");
            // Saves the current Z, then retracts to machine Z0 before the attachment change, so
            // the probe can return to the starting height later.
            sb.AppendLine("#<startz>=#<_z>");
            sb.AppendLine("G90 G53 G00 Z0.0");
            // Zeroes the tool table entry of the probe's tool number for X, Y and Z.
            sb.AppendLine(FormattableString.Invariant(
                $"G10 L1 P{toolNumber_} X0 Y0 Z0"));
            sb.AppendLine(FormattableString.Invariant(
                $"M106 P{attachmentNumber_}"));
            sb.AppendLine("G53 G00 W0.0");
            if (enableMCode_ > 0) {
                sb.AppendLine(FormattableString.Invariant($"M{enableMCode_}"));
            }
            // Returns to the Z saved in #<startz> after the probe is enabled.
            sb.AppendLine("G90 G00 Z#<startz>");
            // Arguments are passed in this order: attachment number, stylus radius, bore radius,
            // bore center X, bore center Y, bore depth, probe index and top height. Doubles use
            // the unit's format string in invariant culture, so a comma decimal separator never
            // reaches the G-code.
            sb.AppendLine(
                $"O<work_cal_probe> call [{attachmentNumber_}]" +
                " [" + WizardHelpers.GetDoubleAsInvariantString(radius, fmtStr) + "]" +
                " [" + WizardHelpers.GetDoubleAsInvariantString(boreRadius, fmtStr) + "]" +
                " [" + WizardHelpers.GetDoubleAsInvariantString(cx, fmtStr) + "]" +
                " [" + WizardHelpers.GetDoubleAsInvariantString(cy, fmtStr) + "]" +
                " [" + WizardHelpers.GetDoubleAsInvariantString(boreDepth, fmtStr) + "]" +
                $" [{probeIndex_}]" +
                " [" + WizardHelpers.GetDoubleAsInvariantString(topZ, fmtStr) + "]");
            WizardResultScratch.AppendCommit(sb, 1, "#<_value>", 10);
            if (disableMCode_ > 0) {
                sb.AppendLine(FormattableString.Invariant($"M{disableMCode_}"));
            }
            // M2 ends the program after the optional disable code.
            sb.AppendLine("M2");

            var text = sb.ToString();
            DebugProgramText = text;

            // The guard is marked and the gauge profile stored only inside the file command's
            // callback, which receives the created path; ProgramGenerated, by contrast, is set
            // right after Execute returns.
            fileHandler_.Execute(new CreateNcFileCommand(text, "workcal", null, path => {
                programGuard_.MarkGenerated(path);
                StoreGaugeProfile(progUnit);
            }));
            ProgramGenerated = true;
        }

        /// <summary>
        /// GetOrCreateProfile is called with this wizard's gauge, and each stored value is
        /// multiplied by the factor from its own unit to the display unit.
        /// </summary>
        private void LoadGaugeProfile(UnitDetail displayUnit) {
            var profile = gaugeSettings_.GetOrCreateProfile(gauge_, units_);
            BoreDiameterVm.SetValue(profile.BoreDiameter.Value * profile.BoreDiameter.Units.GetConversionTo(displayUnit));
            BoreDepthVm.SetValue(profile.BoreDepth.Value * profile.BoreDepth.Units.GetConversionTo(displayUnit));
        }

        /// <summary>
        /// Stores the typed bore values tagged with the unit they were entered in, keyed by gauge
        /// name, so LoadGaugeProfile can convert them back later.
        /// </summary>
        private void StoreGaugeProfile(UnitDetail enteredUnit) {
            gaugeSettings_.StoreProfile(
                gauge_.Name,
                new UnitizedValue<double>(enteredUnit, BoreDiameterVm.UserInput.Value),
                new UnitizedValue<double>(enteredUnit, BoreDepthVm.UserInput.Value));
        }

        /// <summary>
        /// Concatenates every input that affects the program: reference units and X, Y, Z, the
        /// three numeric fields, the corner flag and the probe assignments. The "R" round-trip
        /// format makes even the smallest change in a double alter the string; a null model yields
        /// empty segments.
        /// </summary>
        private string BuildCurrentFingerprint() {
            var position = ReferencePositionVm.Model;
            var pos = position?.Position;
            return string.Create(System.Globalization.CultureInfo.InvariantCulture,
                $"{position?.LinearUnits?.Abbreviation}|{position?.AngularUnits?.Abbreviation}|" +
                $"{pos?.X:R}|{pos?.Y:R}|{pos?.Z:R}|" +
                $"{StylusDiameterVm.UserInput.Value:R}|{BoreDiameterVm.UserInput.Value:R}|{BoreDepthVm.UserInput.Value:R}|" +
                $"{CornerMeasured}|" +
                $"{AttachmentResolved}|{probeIndex_}|{attachmentNumber_}|{toolNumber_}");
        }

        /// <summary>
        /// Prefers the configured probe diameter when it is positive, converted from the machine
        /// linear unit; otherwise the default is 8 mm converted, about 0.31496 in for an inch user
        /// unit.
        /// </summary>
        private double GetSeedDiameter(IPositionProvider positionProvider, ProbeOffsetController probeController, UnitDetail userUnit) {
            if (WorkProbeInstalled) {
                var diameterOpt = probeController.Probes.Lookup(probeIndex_);
                if (diameterOpt.HasValue && diameterOpt.Value.Diameter.Value > 0) {
                    var rawDia = diameterOpt.Value.Diameter.Value;
                    var machineLinear = positionProvider.MachineLinearUnit;
                    var conversion = machineLinear.GetConversionTo(userUnit);
                    return rawDia * conversion;
                }
            }

            // The name is kept, but this looks up the millimetre unit, which is the unit of
            // DefaultStylusDiameterMm.
            var inchUnit = units_.GetUnitByAbbreviation("mm");
            return DefaultStylusDiameterMm * inchUnit.GetConversionTo(userUnit);
        }

        /// <summary>
        /// Both calls pass this view model as the owner, with true to lock and false to unlock.
        /// </summary>
        public void LockKeys() => keyLocker_.Execute(new LockKeysCommand(this, true));
        public void UnlockKeys() => keyLocker_.Execute(new LockKeysCommand(this, false));
    }
}
