/*
 * Builds and runs the setup for a wizard that writes a G-code program to probe a round tube on a
 * rotary axis, then shows the measured center and deviations. The constructor creates the length
 * inputs with inch defaults, and activation converts them to the user's linear unit. Activation
 * also wires every input into a GeneratedWizardProgramGuard and enables Generate only while the
 * inputs are valid and no current program exists. GenerateProgramContent writes mode lines, the
 * probe startup, and a do/while loop that probes each tube location and stores its values in
 * numbered parameters from #4705 upward, then hands the text to the file handler. When parameter
 * #4799 rises above the value seen at activation, the result readers decode either a
 * single-station layout or a multi-station layout and fill the result texts and the insight panel.
 * HasResult decides whether later input changes may redraw the setup insight over a shown result.
 */
using DynamicData;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets;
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
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using ReactiveUI;
using System.Collections.Generic;

namespace Solsarel.Cnc.Cam.Wizards
{
        /// <summary>
        /// Generates a program for probing a round tube on the rotary axis
        /// so the parameters can be adjusted before generating a program
        /// </summary>
        public class ProbeRoundTubeWizardVm : VmBase, IGeneratedProgramWizardVm, IWizardInsightSource
        {
        /// <summary>
        /// Count of values one probe cycle leaves from #4705 on. PopulateResultsIfCurrentRun reads
        /// them as H and Z averages, diameter, four H and four Z deviations, four spans, the
        /// expected span and a centerline flag (#4705 to #4721).
        /// </summary>
        private const int RoundTubeLegacyValueCount = 17;
        /// <summary>
        /// The multi-station layout puts a four-value header first (station count, stabilizer
        /// offset, spacing, centerline flag), so the 17 first-station values move up four places to
        /// start at #4709.
        /// </summary>
        private const int StationPayloadHeaderValueCount = 4;
        private const int StationPayloadLegacyOffset = StationPayloadHeaderValueCount;
        /// <summary>
        /// Rows start 25 values past #4705, at #4730. This must stay at least 4 + 17 = 21, so the
        /// moved first-station block, which ends at #4725, never overwrites row 0.
        /// </summary>
        private const int StationPayloadRowStartOffset = 25;
        private const int StationPayloadRowStartAddress = 4705 + StationPayloadRowStartOffset;
        /// <summary>
        /// Each row holds the station position plus four H and four Z values. With MaxStationCount
        /// 7, the payload is 25 + 7 * 9 = 88 values, so the last row ends at #4792, below the #4799
        /// counter watched for results.
        /// </summary>
        private const int StationPayloadPointValueCount = 9;
        private const int MaxStationCount = 7;
        private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
        private readonly IUnitDetailProvider units_;
        private readonly MachineAxisConfig rotaryAxisConfig_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private UnitDetail activeLinearUnit_;
        private readonly TiltHeadController tiltHeadController_;
        private readonly MachineAxisConfig wAxisConfig_;
        private readonly INcParameterProvider paramProvider_;
        private readonly IWorkOffsetController workOffsetController_;
        private readonly GeneratedWizardProgramGuard programGuard_;
        private readonly WizardResultPreviewWriter resultPreviewWriter_;
        /// <summary>
        /// Last #4799 value accepted. A result is shown only when the parameter rises above it, so
        /// values left from an earlier run are ignored.
        /// </summary>
        private double observedResultCounter_;
        /// <summary>
        /// Selects "Preview Results" over "Results" as the result panel heading.
        /// GenerateProgramContent resets it to false.
        /// </summary>
        private bool previewResultActive_;
        /// <summary>
        /// Status text delivered by the program guard through SetProgramStatusText. It has the
        /// lowest priority in ProbeGeometryStatusText.
        /// </summary>
        private string programStatusText_ = string.Empty;
        /// <summary>
        /// Visual reference shown at the top of the wizard dialog.
        /// </summary>
        private string imagePath_ = "Images/probe_round_wiz.png";
        /// <summary>
        /// Visual reference shown at the top of the wizard dialog.
        /// </summary>
        public string ImagePath
        {
            get => imagePath_;
            set => this.RaiseAndSetIfChanged(ref imagePath_, value);
        }
        /// <summary>
        /// Text description shown under the icon.
        /// It should explain the wizards outcome and steps.
        /// </summary>
        private string description_ = DescriptionText;

        /// <summary>
        /// Also shown as the setup insight body whenever HasProbeGeometryStatus is false.
        /// </summary>
        public const string DescriptionText =
            "Enter the tube parameters and press generate.\r\n" +
            "Switch to the generated program in a machine operation workspace.\r\n" +
            "Jog the probe above the center of the tube. Press Run.";

        public string Description
        {
            get => description_;
            set => this.RaiseAndSetIfChanged(ref description_, value);
        }

        public WizardInsightVm WizardInsight { get; } = new WizardInsightVm();
        private string debugProgramText_ = string.Empty;
        private string centerText_ = string.Empty;
        private string sizeText_ = string.Empty;
        private string sideSpanText_ = string.Empty;
        private string horizontalDeviationText_ = string.Empty;
        private string zDeviationText_ = string.Empty;

        public string GenerateTitle => Translator.Translate("Generate");
        public TitledDoubleTextBoxVm TubeDiameterVm { get; }
        public TitledDoubleTextBoxVm ProbeMaxDiameterVm { get; }
        public TitledDoubleTextBoxVm ProbeMaxDepthVm { get; }

        public TitledDoubleTextBoxVm ProbeToStabilizerDistanceVm { get; }
        public TitledIntTextBoxVm ProbeStationCountVm { get; }
        public TitledDoubleTextBoxVm ProbeStationSpacingVm { get; }
        /// <summary>
        /// Its value becomes the L1 or L0 word of the probe command and is also passed to the probe
        /// startup block.
        /// </summary>
        public TitledValueVm<bool> UseExistingOriginVm { get; }
        public string WorkOffsetTitle => Translator.Translate("Work Offset");
        public IReadOnlyList<WorkOffset> WorkOffsets { get; }
        public string ProbeTargetTitle => Translator.Translate("Probe");
        public IReadOnlyList<ProbeCycleTarget> ProbeTargets { get; }
        public string GeneratedNgcTitle => Translator.Translate("Generated Program");
        public string PreviewResultTitle => Translator.Translate("Preview Result");
        public bool IsPreviewResultAvailable => false;
        public string ResultsTitle => Translator.Translate("Results");
        public string CenterTitle => Translator.Translate("Center Correction");
        public string SizeTitle => Translator.Translate("Tube Size");
        public string SideSpanTitle => Translator.Translate("Side Probe Span");
        public string HorizontalDeviationTitle => Translator.Translate("Horizontal Deviation");
        public string ZDeviationTitle => Translator.Translate("Z Deviation");
        public ReactiveCommand<Unit, Unit> GenerateProgram { get; private set; }
        public ReactiveCommand<Unit, Unit> PreviewResult { get; private set; }
        public string DebugProgramText
        {
            get => debugProgramText_;
            private set => this.RaiseAndSetIfChanged(ref debugProgramText_, value);
        }

        private ProbeCycleTarget selectedProbeTarget_;

        public ProbeCycleTarget SelectedProbeTarget
        {
            get => selectedProbeTarget_;
            set
            {
                // The change flag is taken before the assignment, because afterwards the field
                // already equals value. The dependent properties are raised only on a real change,
                // since each of them reads the target.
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

        /// <summary>
        /// Hidden for a work probe, because its diameter comes from the target itself in
        /// GetProbeDiameterForProgram and this box is then ignored.
        /// </summary>
        public bool ShowProbeMaxDiameter => SelectedProbeTarget == null || !SelectedProbeTarget.IsWorkProbe;

        /// <summary>
        /// Priority order: the target's own invalid reason, then the first failed input rule, then
        /// the guard's status text. An empty result hides the status line through
        /// HasProbeGeometryStatus.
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
                if (!string.IsNullOrWhiteSpace(validationMessage))
                {
                    return validationMessage;
                }

                return programStatusText_;
            }
        }

        public bool HasProbeGeometryStatus => !string.IsNullOrWhiteSpace(ProbeGeometryStatusText);

        /// <summary>
        /// While programGuard_ is still null, these fall back to enabled inputs and no current
        /// program.
        /// </summary>
        public bool InputsEnabled => programGuard_?.InputsEnabled ?? true;
        public bool GeneratedProgramIsCurrent => programGuard_?.GeneratedProgramIsCurrent ?? false;
        public WorkOffset SelectedWorkOffset
        {
            get => selectedWorkOffset_;
            set => this.RaiseAndSetIfChanged(ref selectedWorkOffset_, value);
        }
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
        public string SideSpanText
        {
            get => sideSpanText_;
            private set => this.RaiseAndSetIfChanged(ref sideSpanText_, value);
        }
        public string HorizontalDeviationText
        {
            get => horizontalDeviationText_;
            private set => this.RaiseAndSetIfChanged(ref horizontalDeviationText_, value);
        }
        public string ZDeviationText
        {
            get => zDeviationText_;
            private set => this.RaiseAndSetIfChanged(ref zDeviationText_, value);
        }
        private WorkOffset selectedWorkOffset_;
        private bool hasResult_;
        /// <summary>
        /// Only some dependencies are null-checked. tiltHeadController and wAxisConfig may be null,
        /// and GenerateProgramContent then skips the tilt head Z handling. Input boxes get fixed
        /// defaults here, and unit conversion and event wiring happen in AssignLinearUnits and
        /// WhenActivated.
        /// </summary>
        public ProbeRoundTubeWizardVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IUnitDetailProvider units, ICommandHandler<CreateNcFileCommand> fileHandler, MachineAxisConfig rotaryAxisConfig, ICommandHandler<LockKeysCommand> keyLocker, TiltHeadController tiltHeadController, MachineAxisConfig wAxisConfig, ProbeOffsetController probeOffsetController, INcParameterProvider paramProvider, ICommandHandler<NcParameterCommand> parameterHandler, IWorkOffsetController workOffsetController, MachineNcProgramWorkspace ncWorkspace, IAutoController autoController) 
            : base(schedulerProvider, translator)
        {
            fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));
            units_ = units ?? throw new ArgumentNullException(nameof(units));
            rotaryAxisConfig_ = rotaryAxisConfig ?? throw new ArgumentNullException(nameof(rotaryAxisConfig));
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            paramProvider_ = paramProvider ?? throw new ArgumentNullException(nameof(paramProvider));
            workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            resultPreviewWriter_ = new WizardResultPreviewWriter(paramProvider_, parameterHandler);
            tiltHeadController_ = tiltHeadController;
            wAxisConfig_ = wAxisConfig;
            // The guard receives BuildCurrentFingerprint to describe the current inputs and
            // SetProgramStatusText to report status back into ProbeGeometryStatusText.
            programGuard_ = new GeneratedWizardProgramGuard(
                SchedulerProvider,
                Translator,
                ncWorkspace,
                autoController,
                BuildCurrentFingerprint,
                SetProgramStatusText);

            Title = Translator.Translate("Probe Round Tube");
            // Diameter and depth boxes have a lower bound of 1e-6. The stabilizer offset and
            // spacing boxes accept any sign. The station count box only enforces at least 1, and
            // the upper limit of 7 comes from the validation methods.
            TubeDiameterVm = new TitledDoubleTextBoxVm(Translator.Translate("Tube Outside Diameter"), SchedulerProvider, Translator, 1e-6, double.MaxValue);
            ProbeMaxDiameterVm = new TitledDoubleTextBoxVm(Translator.Translate("Probe Max Diameter"), SchedulerProvider, Translator, 1e-6, double.MaxValue);
            ProbeMaxDiameterVm.SetValue(1.0);
            ProbeMaxDepthVm = new TitledDoubleTextBoxVm(Translator.Translate("Side Probe Depth"), SchedulerProvider, Translator, 1e-6, double.MaxValue);
            ProbeMaxDepthVm.SetValue(0.5);
            ProbeToStabilizerDistanceVm = new TitledDoubleTextBoxVm(Translator.Translate("Stabilizer Offset From Probe"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            ProbeStationCountVm = new TitledIntTextBoxVm(Translator.Translate("Probe Locations"), SchedulerProvider, Translator, 1, int.MaxValue);
            ProbeStationCountVm.SetValue(1);
            ProbeStationSpacingVm = new TitledDoubleTextBoxVm(Translator.Translate("Location Spacing"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            ProbeStationSpacingVm.SetValue(6.0);
            ProbeTargets = ProbeCycleTarget.BuildTargets(Translator, probeOffsetController);
            SelectedProbeTarget = ProbeCycleTarget.GetDefaultTarget(ProbeTargets);
            // A one-time snapshot ordered by Index. Offsets added to the controller later do not
            // appear in this list.
            WorkOffsets = workOffsetController_.Offsets.Items
                .OrderBy(x => x.Index)
                .ToList();
            // Rotary index 3 labels the centerline "Y", and any other index labels it "X", the
            // same rule GetHorizontalAxisWord uses.
            string axisUseText = rotaryAxisConfig_?.Index.Value == 3 ? "Y" : "X";
            UseExistingOriginVm = new TitledValueVm<bool>()
            {
                Title = Translator.Translate("Use existing " + axisUseText + " centerline"),
            };
            UseExistingOriginVm.Value = true;

            // Starting from inches means the defaults 1.0, 0.5 and 6.0 are inch values.
            // activeLinearUnit_ is still null here, so the conversion factor is 1.0 and the values
            // stay as set.
            AssignLinearUnits(units.GetUnitByAbbreviation("in"));

            // Fills the insight panel with setup content before activation, so it is not empty
            // when first shown.
            RefreshSetupInsight();

            this.WhenActivated(disposables =>
            {
                // These assignments change watched inputs. Running them inside
                // SuppressInvalidation keeps the guard from treating activation itself as a user
                // change.
                programGuard_.SuppressInvalidation(() =>
                {
                    // Make sure to use the current user linear units
                    AssignLinearUnits(units_.GetUserUnit(UnitDetailType.Linear));
                    SelectedWorkOffset = WizardHelpers.SelectActiveWorkOffset(WorkOffsets, workOffsetController_);
                    // Snapshot the result counter, so PopulateResultsIfCurrentRun reacts only to
                    // runs that finish after the wizard is activated.
                    observedResultCounter_ = ReadResultParam(4799);
                });

                // The watch can fire off the UI thread. ObserveOn moves the result handling to the
                // dispatcher, because it sets bound properties.
                paramProvider_.NumberedParameters
                    .Watch(4799)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => PopulateResultsIfCurrentRun())
                    .DisposeWith(disposables);

                // Each WhenAnyValue emits its current value on subscription, so the merged stream
                // fires once per source at activation and then on every change of any input or
                // selection.
                IObservable<Unit> validationInputs = Observable.Merge(
                    this.WhenAnyValue(x => x.SelectedProbeTarget).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedWorkOffset).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.TubeDiameterVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeMaxDiameterVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeMaxDepthVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeToStabilizerDistanceVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeStationCountVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ProbeStationSpacingVm.UserInput.Value).Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.UseExistingOriginVm.Value).Select(_ => Unit.Default));
                programGuard_.Activate(validationInputs, disposables);
                // The guard owns these two flags. Re-raising them under this view model's names
                // lets bindings and canGenerateProgram see the changes.
                programGuard_.WhenAnyValue(x => x.InputsEnabled)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(InputsEnabled)))
                    .DisposeWith(disposables);
                programGuard_.WhenAnyValue(x => x.GeneratedProgramIsCurrent)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(GeneratedProgramIsCurrent)))
                    .DisposeWith(disposables);

                // CombineLatest waits until every source has emitted once, then recomputes on each
                // change. Generate is allowed only when the file handler is enabled, inputs are
                // enabled, no current program exists, a valid target and an offset are chosen, and
                // InputsAreValid passes. Because a current program disables the command, a new one
                // needs an input change first.
                var canGenerateProgram = fileHandler_.EnabledObs
                    .CombineLatest(
                        this.WhenAnyValue(x => x.SelectedProbeTarget),
                        this.WhenAnyValue(x => x.SelectedWorkOffset),
                        this.WhenAnyValue(x => x.InputsEnabled),
                        this.WhenAnyValue(x => x.GeneratedProgramIsCurrent),
                        this.WhenAnyValue(x => x.TubeDiameterVm.UserInput.Value),
                        this.WhenAnyValue(x => x.ProbeMaxDiameterVm.UserInput.Value),
                        this.WhenAnyValue(x => x.ProbeMaxDepthVm.UserInput.Value),
                        this.WhenAnyValue(x => x.ProbeToStabilizerDistanceVm.UserInput.Value),
                        this.WhenAnyValue(x => x.ProbeStationCountVm.UserInput.Value),
                        this.WhenAnyValue(x => x.ProbeStationSpacingVm.UserInput.Value),
                        (enabled, target, offset, inputsEnabled, generatedCurrent, tubeDiameter, probeDiameter, probeDepth, stabilizerDistance, stationCount, stationSpacing) =>
                            enabled &&
                            inputsEnabled &&
                            !generatedCurrent &&
                            target != null &&
                            target.IsValid &&
                            offset != null &&
                            InputsAreValid(target, tubeDiameter, probeDiameter, probeDepth, stabilizerDistance, stationCount, stationSpacing))
                    .ObserveOn(SchedulerProvider.Dispatcher);

                // Commands are created per activation and disposed with it, so each activation
                // replaces the previous GenerateProgram and PreviewResult instances.
                GenerateProgram = ReactiveCommand.Create(GenerateProgramContent, canGenerateProgram)
                    .DisposeWith(disposables);

                var canPreviewResult = Observable.Return(false)
                    .ObserveOn(SchedulerProvider.Dispatcher);

                PreviewResult = ReactiveCommand.Create(PreviewResultContent, canPreviewResult)
                    .DisposeWith(disposables);

                // Any input change re-raises the status text. The setup insight is redrawn only
                // while no result is shown, so an input edit does not wipe a displayed
                // measurement.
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

        /// <summary>
        /// Align all length inputs to the new unit
        /// </summary>
        private void AssignLinearUnits(UnitDetail newUnit)
        {
            // Returns early when the unit is unchanged, so repeated activations with the same user
            // unit do not reformat the boxes.
            if (activeLinearUnit_ == newUnit)
            {
                return;
            }

            ValueFormat valueFormat = units_.GetValueFormat(newUnit);
            // The factor converts from the previous unit to the new one. For example, moving from
            // inches to millimetres with a factor of 25.4 turns a spacing of 6.0 into 152.4 and a
            // probe diameter of 1.0 into 25.4.
            double unitConversion = activeLinearUnit_?.GetConversionTo(newUnit) ?? 1.0;

            // Aligning the tube diameter
            double tubeDiameter = TubeDiameterVm.UserInput.Value;
            TubeDiameterVm.SetDisplayUnits(newUnit.Abbreviation);
            TubeDiameterVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);
            TubeDiameterVm.SetValue(tubeDiameter * unitConversion);

            // Aligning the probe diameter
            double probeMaxDiameter = ProbeMaxDiameterVm.UserInput.Value;
            ProbeMaxDiameterVm.SetDisplayUnits(newUnit.Abbreviation);
            ProbeMaxDiameterVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);
            ProbeMaxDiameterVm.SetValue(probeMaxDiameter * unitConversion);

            // Aligning the probe max depth
            double probeMaxDepth = ProbeMaxDepthVm.UserInput.Value;
            ProbeMaxDepthVm.SetDisplayUnits(newUnit.Abbreviation);
            ProbeMaxDepthVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);
            ProbeMaxDepthVm.SetValue(probeMaxDepth * unitConversion);

            double probeToStabilizerDistance = ProbeToStabilizerDistanceVm.UserInput.Value;
            ProbeToStabilizerDistanceVm.SetDisplayUnits(newUnit.Abbreviation);
            ProbeToStabilizerDistanceVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);
            ProbeToStabilizerDistanceVm.SetValue(probeToStabilizerDistance * unitConversion);

            double probeStationSpacing = ProbeStationSpacingVm.UserInput.Value;
            ProbeStationSpacingVm.SetDisplayUnits(newUnit.Abbreviation);
            ProbeStationSpacingVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);
            ProbeStationSpacingVm.SetValue(probeStationSpacing * unitConversion);

            // Stored only after all boxes are converted, so the next call converts from this unit.
            activeLinearUnit_ = newUnit;
            this.RaisePropertyChanged(nameof(ProbeGeometryStatusText));
            this.RaisePropertyChanged(nameof(HasProbeGeometryStatus));
        }

        /// <summary>
        /// Write the program that probes the outer roundness of the tube
        /// and hand it to the file handler.
        /// </summary>
        private void GenerateProgramContent()
        {
            // Rechecks the same rules as canGenerateProgram and returns without writing anything
            // when any of them fails.
            if (SelectedProbeTarget == null ||
                !SelectedProbeTarget.IsValid ||
                SelectedWorkOffset == null ||
                !InputsAreValid(
                    SelectedProbeTarget,
                    TubeDiameterVm.UserInput.Value,
                    ProbeMaxDiameterVm.UserInput.Value,
                    ProbeMaxDepthVm.UserInput.Value,
                    ProbeToStabilizerDistanceVm.UserInput.Value,
                    ProbeStationCountVm.UserInput.Value,
                    ProbeStationSpacingVm.UserInput.Value))
            {
                return;
            }

            // Clears guard status and any shown result, so the panel returns to setup content for
            // the new program.
            SetProgramStatusText(string.Empty);
            HasResult = false;
            previewResultActive_ = false;
            RefreshSetupInsight();

            // Rotary index 3 gives 1 and any other index gives 2. An inverted axis maps these to 3
            // and 4. GetTubeAxisWord turns 1 and 3 into X and 2 and 4 into Y, and the number is
            // also sent as the P word.
            int axisIndex = rotaryAxisConfig_.Index.Value == 3 ? 1 : 2;
            if (rotaryAxisConfig_.InvertedAxis.Value)
            {
                if (axisIndex == 1)
                {
                    axisIndex = 3;
                }
                else
                {
                    axisIndex = 4;
                }
            }

            string useExistingRotationCenter = UseExistingOriginVm.Value ? "1" : "0";

            // Maps the offset index to the Q word. For example, index 1 gives "54", index 7 gives
            // "59.1", and any index outside 1 to 9 gives "0".
            var workOffsetCode = GetWorkOffsetCode(SelectedWorkOffset?.Index ?? workOffsetController_.GetActiveOffset()?.Index ?? 0);
            // The H word is 1 for a work probe and 0 otherwise.
            string useWorkProbePromptOption = SelectedProbeTarget.IsWorkProbe ? "1" : "0";
            double probeDiameterForProgram = GetProbeDiameterForProgram();
            int stationCount = ProbeStationCountVm.UserInput.Value;
            // The size the commit block records for the station layout. For example, 3 stations
            // give 25 + 3 * 9 = 52 values.
            int stationPayloadValueCount = GetStationPayloadValueCount(stationCount);

            var valueFormat = units_.GetValueFormat(activeLinearUnit_);
            TiltHeadConfig tiltHeadConfig = null;
            if (tiltHeadController_ != null)
            {
                tiltHeadConfig = tiltHeadController_.TiltHeadConfig;
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("(Probe Round Tube)");
            WizardHelpers.AppendSingleUseProgramMarker(stringBuilder);
            WizardHelpers.AppendWorkProbeDownRequirement(stringBuilder, SelectedProbeTarget);
            // These header lines are G-code comments that record the inputs inside the program
            // text, formatted with the unit's base format in invariant culture.
            stringBuilder.AppendLine($"(Tube Diameter {WizardHelpers.GetDoubleAsInvariantString(TubeDiameterVm.UserInput.Value, valueFormat.BaseFormatString)} {activeLinearUnit_.Abbreviation})");
            stringBuilder.AppendLine($"(Side Probe Depth {WizardHelpers.GetDoubleAsInvariantString(ProbeMaxDepthVm.UserInput.Value, valueFormat.BaseFormatString)} {activeLinearUnit_.Abbreviation})");
            stringBuilder.AppendLine(FormattableString.Invariant($"(Probe Locations {stationCount})"));
            stringBuilder.AppendLine($"(Location Spacing {WizardHelpers.GetDoubleAsInvariantString(ProbeStationSpacingVm.UserInput.Value, valueFormat.BaseFormatString)} {activeLinearUnit_.Abbreviation})");
                stringBuilder.AppendLine($"(Stabilizer Offset From Probe {WizardHelpers.GetDoubleAsInvariantString(ProbeToStabilizerDistanceVm.UserInput.Value, valueFormat.BaseFormatString)} {activeLinearUnit_.Abbreviation})");
            stringBuilder.AppendLine($"(Work Offset {SelectedWorkOffset?.Name ?? string.Empty})");
            stringBuilder.AppendLine("(Entered tube diameter is used for the Z centerline)");

            stringBuilder.AppendLine("G17 G80 G90 G40 G54 G94"); // set basic modes
            // The blend tolerance is written with three decimals. In millimetres 0.0254 prints as
            // "G64 P0.025", and in inches it prints as "G64 P0.001".
            var lookahead_tolerance_in = activeLinearUnit_.Abbreviation == "mm" ? 0.0254 : 0.001;
            stringBuilder.AppendLine(FormattableString.Invariant($"G64 P{lookahead_tolerance_in:F3}"));

            stringBuilder.AppendLine(string.Empty);
            // Only the abbreviation "mm" selects G21. Every other unit is written as G20.
            if (activeLinearUnit_.Abbreviation == "mm")
            {
                stringBuilder.AppendLine($"G21 (Units: {activeLinearUnit_.Abbreviation})");
            }
            else
            {
                stringBuilder.AppendLine($"G20 (Units: {activeLinearUnit_.Abbreviation})");
            }
            stringBuilder.AppendLine(string.Empty);

            // The Z handling applies only with a tilt head config and a real W axis. A target that
            // uses the W axis moves Z first, and any other target restores Z zero afterward, so at
            // most one of the two flags is true.
            bool zRequiredForLegacyTilt = tiltHeadConfig != null && wAxisConfig_ != null && !wAxisConfig_.AxisIsFaked;
            bool moveZBeforeProbing = zRequiredForLegacyTilt && SelectedProbeTarget.UsesWAxis;
            bool restoreZZeroAfterProbing = zRequiredForLegacyTilt && !SelectedProbeTarget.UsesWAxis;
            double tiltPosition = 0;
            if (moveZBeforeProbing)
            {
                // The W plasma cut position is converted from the units of Joint1Offset into the
                // active unit. It is computed only when Z moves first, and otherwise it stays 0.
                double conversionFactor = tiltHeadConfig.Joint1Offset.Value.LinearUnits.GetConversionTo(activeLinearUnit_);
                tiltPosition = tiltHeadConfig.WPlasmaCutPosition.Value * conversionFactor;
            }

            // The boolean after the centerline option is true when the tube runs along Y (axis
            // index 2 or 4). "prnd_centerline_move" and the formatted tilt position are passed as
            // they are to the startup helper.
            WizardHelpers.AppendProbeStartup(
                stringBuilder,
                SelectedProbeTarget,
                moveZBeforeProbing,
                restoreZZeroAfterProbing,
                UseExistingOriginVm.Value,
                axisIndex == 2 || axisIndex == 4,
                "prnd_centerline_move",
                WizardHelpers.GetDoubleAsInvariantString(tiltPosition, valueFormat.BaseFormatString));
            stringBuilder.AppendLine(string.Empty);

            // Builds one probe line that the loop repeats at every station. For example, index 1
            // with a work probe and existing centerline gives words such as "P1 L1 Q54 H1" after
            // the X diameter, D probe diameter and Z depth values.
            AppendRoundStationLoop(
                stringBuilder,
                axisIndex,
                GetTubeAxisWord(axisIndex),
                FormattableString.Invariant($"{SelectedProbeTarget.GetProbeCommand(CenterProbeMode.SaveZAndStepX)} X{WizardHelpers.GetDoubleAsInvariantString(TubeDiameterVm.UserInput.Value, valueFormat.BaseFormatString)} D{WizardHelpers.GetDoubleAsInvariantString(probeDiameterForProgram, valueFormat.BaseFormatString)} Z{WizardHelpers.GetDoubleAsInvariantString(ProbeMaxDepthVm.UserInput.Value, valueFormat.BaseFormatString)} P{axisIndex} L{useExistingRotationCenter} Q{workOffsetCode} H{useWorkProbePromptOption}"),
                stationCount,
                WizardHelpers.GetDoubleAsInvariantString(ProbeStationSpacingVm.UserInput.Value, valueFormat.BaseFormatString),
                WizardHelpers.GetDoubleAsInvariantString(ProbeToStabilizerDistanceVm.UserInput.Value, valueFormat.BaseFormatString));
            // Passes 9, the retcode variable and the payload size. PopulateResultsIfCurrentRun
            // routes a 9 found at #4701 to the station reader, which requires #4704 to hold at
            // least the payload size.
            WizardResultScratch.AppendCommit(
                stringBuilder,
                9,
                "#<station_retcode>",
                stationPayloadValueCount);

            // Probes with a disable M code get their disable command before the program end.
            if (SelectedProbeTarget.DisableMCode > 0)
            {
                stringBuilder.AppendLine(SelectedProbeTarget.DisableProbeCommand);
            }
            stringBuilder.AppendLine("M2");
            string programText = stringBuilder.ToString();
            DebugProgramText = programText;

            // The text is also kept in DebugProgramText for display. The guard's MarkGenerated is
            // handed to the file command together with the program.
            fileHandler_.Execute(new CreateNcFileCommand(programText, null, null, programGuard_.MarkGenerated));
        }

        /// <summary>
        /// Emits the do/while loop that probes every station, stores one 9-value row per station,
        /// then rewrites #4705 onward into the four-value header followed by the first station's 17
        /// values. Rows are written inside the loop and the header afterwards, and the
        /// first-station snapshot is what keeps those 17 values from being lost when the header
        /// overwrites #4705 to #4708.
        /// </summary>
        private static void AppendRoundStationLoop(StringBuilder sb, int axisIndex, string tubeAxisWord, string probeCommand, int stationCount, string stationSpacing, string stabilizerOffsetFromProbe)
        {
            sb.AppendLine(FormattableString.Invariant($"#<station_count>={stationCount}"));
            sb.AppendLine($"#<station_spacing>={stationSpacing}");
            sb.AppendLine("#<station_index>=0");
            sb.AppendLine("#<station_retcode>=0");
            // A do/while runs the probe command at least once, so a station count of 1 still
            // probes one location.
            sb.AppendLine("O<prnd_station_loop> do");
            sb.AppendLine(probeCommand);
            // Keeps the probe cycle's return value, which the commit block later receives as its
            // return code variable.
            sb.AppendLine("#<station_retcode>=#<_value>");
            // Only the first station's 17 values are saved, because every later probe writes over
            // the same #4705 to #4721 addresses.
            sb.AppendLine("    O<prnd_save_first_station> if [#<station_index> EQ 0]");
            for (int i = 0; i < RoundTubeLegacyValueCount; i++)
            {
                sb.AppendLine(FormattableString.Invariant($"        #<prnd_first_{i}>=#[{4705 + i}]"));
            }
            sb.AppendLine("    O<prnd_save_first_station> endif");
            // Row address example: station index 2 gives 4730 + 2 * 9 = 4748, so that row occupies
            // #4748 to #4756.
            sb.AppendLine(FormattableString.Invariant($"    #<prnd_rowaddr>=[{StationPayloadRowStartAddress} + [#<station_index> * {StationPayloadPointValueCount}]]"));
            // The first row value is the station position along the tube: index times spacing,
            // such as 0, 6 and 12 for a spacing of 6.
            sb.AppendLine("    #[#<prnd_rowaddr>]=[#<station_index> * #<station_spacing>]");
            // Copies #4708 to #4715 into row values 1 to 8. The result readers name these the four
            // H deviations and the four Z deviations.
            sb.AppendLine(FormattableString.Invariant($"    #[#<prnd_rowaddr> + 1]=#[{4705 + 3}]"));
            sb.AppendLine(FormattableString.Invariant($"    #[#<prnd_rowaddr> + 2]=#[{4705 + 4}]"));
            sb.AppendLine(FormattableString.Invariant($"    #[#<prnd_rowaddr> + 3]=#[{4705 + 5}]"));
            sb.AppendLine(FormattableString.Invariant($"    #[#<prnd_rowaddr> + 4]=#[{4705 + 6}]"));
            sb.AppendLine(FormattableString.Invariant($"    #[#<prnd_rowaddr> + 5]=#[{4705 + 7}]"));
            sb.AppendLine(FormattableString.Invariant($"    #[#<prnd_rowaddr> + 6]=#[{4705 + 8}]"));
            sb.AppendLine(FormattableString.Invariant($"    #[#<prnd_rowaddr> + 7]=#[{4705 + 9}]"));
            sb.AppendLine(FormattableString.Invariant($"    #[#<prnd_rowaddr> + 8]=#[{4705 + 10}]"));
            sb.AppendLine("    #<station_index>=[#<station_index> + 1]");
            // The tube steps only when another station remains. Each step retracts Z in machine
            // coordinates, calls O<rot_tube> with the axis index and 90.0, then moves
            // incrementally along the tube axis by the spacing and restores G90.
            sb.AppendLine("    O<prnd_step_station> if [#<station_index> LT #<station_count>]");
            sb.AppendLine("        G90 G53 G00 Z0");
            sb.AppendLine(FormattableString.Invariant($"        O<rot_tube> call [{axisIndex}] [90.0]"));
            sb.AppendLine($"        G91 G00 {tubeAxisWord}#<station_spacing>");
            sb.AppendLine("        G90");
            sb.AppendLine("    O<prnd_step_station> endif");
            sb.AppendLine("O<prnd_station_loop> while [#<station_index> LT #<station_count>]");
            // After a multi-station run, one more retract and O<rot_tube> call follow. A single
            // station never steps, so it gets neither.
            if (stationCount > 1)
            {
                sb.AppendLine("G90 G53 G00 Z0");
                sb.AppendLine(FormattableString.Invariant($"O<rot_tube> call [{axisIndex}] [90.0]"));
            }
            // Header written after the loop: station count, stabilizer offset, spacing, and the
            // first station's last value, which the readers treat as the centerline flag.
            sb.AppendLine(FormattableString.Invariant($"#{4705}=#<station_count>"));
            sb.AppendLine(FormattableString.Invariant($"#{4706}={stabilizerOffsetFromProbe}"));
            sb.AppendLine(FormattableString.Invariant($"#{4707}=#<station_spacing>"));
            sb.AppendLine(FormattableString.Invariant($"#{4708}=#<prnd_first_{RoundTubeLegacyValueCount - 1}>"));
            // Moves the 17 saved values up by four to #4709 through #4725. This is safe because
            // rows start at #4730.
            for (int i = 0; i < RoundTubeLegacyValueCount; i++)
            {
                sb.AppendLine(FormattableString.Invariant($"#{4705 + StationPayloadLegacyOffset + i}=#<prnd_first_{i}>"));
            }
        }

        private void PreviewResultContent()
        {
        }

        /// <summary>
        /// Builds a list in the same order as the parameters the station loop leaves from #4705 on:
        /// four header values, 17 first-station values, zero padding to 25, then 9 values per row.
        /// </summary>
        private static IReadOnlyList<double> BuildRoundPreviewStationPayload(
            int stationCount,
            double stabilizerOffsetFromProbe,
            double stationSpacing,
            double diameter,
            double expectedSpan,
            double horizontalOffset,
            double zOffset,
            double centerlineUpdated)
        {
            var payload = new List<double>
            {
                stationCount,
                stabilizerOffsetFromProbe,
                stationSpacing,
                centerlineUpdated,
                // First-station snapshot.
                horizontalOffset,
                zOffset,
                diameter,
                horizontalOffset,
                -zOffset,
                -horizontalOffset,
                zOffset,
                zOffset,
                horizontalOffset,
                -zOffset,
                -horizontalOffset,
                expectedSpan,
                expectedSpan + horizontalOffset,
                expectedSpan - Math.Abs(zOffset) * 0.5,
                expectedSpan + Math.Abs(zOffset) * 0.25,
                expectedSpan,
                centerlineUpdated,
            };

            // The header and snapshot make 21 values, so four zeros are added to reach the row
            // start offset of 25.
            while (payload.Count < StationPayloadRowStartOffset)
            {
                payload.Add(0);
            }

            // Rows grow linearly with the row number. For example, with horizontalOffset 0.01, row
            // 1 gets 0.01 + 1 * 0.01 * 0.4 = 0.014, and with zOffset 0.02, row 1 gets 0.02 + 0.005
            // = 0.025.
            for (int row = 0; row < stationCount; row++)
            {
                double stationStation = row * stationSpacing;
                double rowHorizontalOffset = horizontalOffset + (row * horizontalOffset * 0.4);
                double rowZOffset = zOffset + (row * zOffset * 0.25);
                payload.Add(stationStation);
                payload.Add(rowHorizontalOffset);
                payload.Add(-rowZOffset);
                payload.Add(-rowHorizontalOffset);
                payload.Add(rowZOffset);
                payload.Add(rowZOffset);
                payload.Add(rowHorizontalOffset);
                payload.Add(-rowZOffset);
                payload.Add(-rowHorizontalOffset);
            }
            return payload;
        }

        /// <summary>
        /// A work probe uses its own diameter converted into the active unit, with a factor of 1.0
        /// when the target has no unit. Every other probe uses the entered max diameter.
        /// </summary>
        private double GetProbeDiameterForProgram()
        {
            if (SelectedProbeTarget == null || !SelectedProbeTarget.IsWorkProbe)
            {
                return ProbeMaxDiameterVm.UserInput.Value;
            }

            double conversionFactor = SelectedProbeTarget.ProbeDiameterUnit?.GetConversionTo(activeLinearUnit_) ?? 1.0;
            return SelectedProbeTarget.ProbeDiameter * conversionFactor;
        }

        /// <summary>
        /// Static, so canGenerateProgram can call it with the combined values. Depth must be
        /// positive and smaller than the tube diameter, and stations must be 1 to 7. Multiple
        /// stations also need a nonzero stabilizer offset and spacing, but either may be negative.
        /// Only non-work probes need a positive probe diameter.
        /// </summary>
        private static bool InputsAreValid(ProbeCycleTarget target, double tubeDiameter, double probeDiameter, double probeDepth, double stabilizerOffsetFromProbe, int stationCount, double stationSpacing)
        {
            if (target == null || !target.IsValid)
            {
                return false;
            }
            if (tubeDiameter <= 0 || probeDepth <= 0 || probeDepth >= tubeDiameter)
            {
                return false;
            }
            if (stationCount < 1 || stationCount > MaxStationCount)
            {
                return false;
            }
            if (stationCount > 1 && (stabilizerOffsetFromProbe == 0 || stationSpacing == 0))
            {
                return false;
            }
            return target.IsWorkProbe || probeDiameter > 0;
        }

        /// <summary>
        /// Reports the first failed rule as text, checked in the same order a user would fix the
        /// inputs. An empty string means no message applies. The probe diameter rule is skipped
        /// when no target is selected.
        /// </summary>
        private string GetInputValidationMessage()
        {
            if (TubeDiameterVm.UserInput.Value <= 0)
            {
                return Translator.Translate("Tube diameter must be greater than zero.");
            }
            if (ProbeMaxDepthVm.UserInput.Value <= 0)
            {
                return Translator.Translate("Side probe depth must be greater than zero.");
            }
            if (ProbeMaxDepthVm.UserInput.Value >= TubeDiameterVm.UserInput.Value)
            {
                return Translator.Translate("Side probe depth must be less than tube diameter.");
            }
            if (SelectedProbeTarget != null && !SelectedProbeTarget.IsWorkProbe && ProbeMaxDiameterVm.UserInput.Value <= 0)
            {
                return Translator.Translate("Probe max diameter must be greater than zero.");
            }
            if (ProbeStationCountVm.UserInput.Value < 1)
            {
                return Translator.Translate("Probe locations must be one or greater.");
            }
            if (ProbeStationCountVm.UserInput.Value > MaxStationCount)
            {
                return FormattableString.Invariant($"Probe locations must be {MaxStationCount} or fewer.");
            }
            if (ProbeStationCountVm.UserInput.Value > 1 && ProbeStationSpacingVm.UserInput.Value == 0)
            {
                return Translator.Translate("Location spacing must be nonzero for multiple probe locations.");
            }
            if (ProbeStationCountVm.UserInput.Value > 1 && ProbeToStabilizerDistanceVm.UserInput.Value == 0)
            {
                return Translator.Translate("Stabilizer offset from probe is required for multiple probe locations.");
            }
            return string.Empty;
        }

        /// <summary>
        /// A null status is stored as empty. The setup insight is redrawn only while no result is
        /// shown, as with input changes.
        /// </summary>
        private void SetProgramStatusText(string text)
        {
            programStatusText_ = text ?? string.Empty;
            this.RaisePropertyChanged(nameof(ProbeGeometryStatusText));
            this.RaisePropertyChanged(nameof(HasProbeGeometryStatus));
            if (!HasResult)
            {
                RefreshSetupInsight();
            }
        }

        /// <summary>
        /// Joins every input that shapes the generated program into one invariant string. The R
        /// format keeps doubles exact, so even a small edit changes the string. An input missing
        /// here would leave the string unchanged when that input changes.
        /// </summary>
        private string BuildCurrentFingerprint()
        {
            return FormattableString.Invariant($"{activeLinearUnit_?.Abbreviation}|{SelectedProbeTarget?.AttachmentNumber}|{SelectedProbeTarget?.ToolNumber}|{SelectedProbeTarget?.GcodeFamily}|{SelectedWorkOffset?.Index}|{TubeDiameterVm.UserInput.Value:R}|{ProbeMaxDiameterVm.UserInput.Value:R}|{ProbeMaxDepthVm.UserInput.Value:R}|{ProbeToStabilizerDistanceVm.UserInput.Value:R}|{ProbeStationCountVm.UserInput.Value}|{ProbeStationSpacingVm.UserInput.Value:R}|{UseExistingOriginVm.Value}");
        }

        /// <summary>
        /// Reads a finished run from numbered parameters. A missing parameter reads as 0, so an
        /// absent counter or flag never passes the checks below.
        /// </summary>
        private void PopulateResultsIfCurrentRun()
        {
            double counter = ReadResultParam(4799);
            // Only a strictly higher counter counts. For example, with 12 seen at activation, a
            // watch firing with 12 returns, while 13 is processed and stored as the new baseline.
            if (counter <= observedResultCounter_)
            {
                return;
            }
            // The counter is stored before the remaining checks, so a run rejected below is not
            // reconsidered on the next firing.
            observedResultCounter_ = counter;

            // #4700 must round to 1, or nothing is shown.
            if ((int)Math.Round(ReadResultParam(4700)) != 1)
            {
                return;
            }

            // #4701 chooses the layout: 9 sends control to the station reader, 6 reads the
            // single-station values at #4705 to #4721, and any other value shows nothing.
            int stationCount = (int)Math.Round(ReadResultParam(4701));
            if (stationCount == 9)
            {
                PopulateStationResultsIfCurrentRun();
                return;
            }
            if (stationCount != 6)
            {
                return;
            }

            // #4704 must report at least the 17 values read below.
            int valueCount = (int)Math.Round(ReadResultParam(4704));
            if (valueCount < RoundTubeLegacyValueCount)
            {
                return;
            }

            string unit = units_.GetUserUnit(UnitDetailType.Linear).Abbreviation;
            double hAvg = ReadResultParam(4705);
            double zAvg = ReadResultParam(4706);
            double diameter = ReadResultParam(4707);
            double h0 = ReadResultParam(4708);
            double h90 = ReadResultParam(4709);
            double h180 = ReadResultParam(4710);
            double h270 = ReadResultParam(4711);
            double z0 = ReadResultParam(4712);
            double z90 = ReadResultParam(4713);
            double z180 = ReadResultParam(4714);
            double z270 = ReadResultParam(4715);
            double span0 = ReadResultParam(4716);
            double span90 = ReadResultParam(4717);
            double span180 = ReadResultParam(4718);
            double span270 = ReadResultParam(4719);
            double expectedSpan = ReadResultParam(4720);
            // Any value above 0.5 counts as an assigned centerline. Otherwise the text reports the
            // existing centerline with the measured values.
            bool centerlineUpdated = ReadResultParam(4721) > 0.5;

            HasResult = true;
            CenterText = centerlineUpdated
                ? FormattableString.Invariant($"Assigned H {hAvg:0.0000}   Z {zAvg:0.0000} {unit}")
                : FormattableString.Invariant($"Existing H used; measured H {hAvg:0.0000}   Z {zAvg:0.0000} {unit}");
            SizeText = FormattableString.Invariant($"Entered OD {diameter:0.0000} {unit}");
            SideSpanText = FormattableString.Invariant($"Expected {expectedSpan:0.0000}   0 {span0:0.0000}   90 {span90:0.0000}   180 {span180:0.0000}   270 {span270:0.0000} {unit}");
            HorizontalDeviationText = FormattableString.Invariant($"0 {h0:+0.0000;-0.0000}   90 {h90:+0.0000;-0.0000}   180 {h180:+0.0000;-0.0000}   270 {h270:+0.0000;-0.0000} {unit}");
            ZDeviationText = FormattableString.Invariant($"0 {z0:+0.0000;-0.0000}   90 {z90:+0.0000;-0.0000}   180 {z180:+0.0000;-0.0000}   270 {z270:+0.0000;-0.0000} {unit}");
            RefreshResultInsight(hAvg, zAvg, diameter, centerlineUpdated, new[] { h0, h90, h180, h270 }, new[] { z0, z90, z180, z270 }, unit);
        }

        /// <summary>
        /// Reads the multi-station layout: the station count from the header at #4705, the
        /// first-station block from #4709, and per-station rows from #4730.
        /// </summary>
        private void PopulateStationResultsIfCurrentRun()
        {
            int valueCount = (int)Math.Round(ReadResultParam(4704));
            int stationCount = (int)Math.Round(ReadResultParam(4705));
            // A count outside 1 to 7 is rejected before any row is read, so a stray value cannot
            // drive reads past the row region.
            if (stationCount < 1 || stationCount > MaxStationCount)
            {
                return;
            }
            // The reported size must cover all rows. For example, 3 stations need at least 52
            // values.
            if (valueCount < GetStationPayloadValueCount(stationCount))
            {
                return;
            }

            string unit = units_.GetUserUnit(UnitDetailType.Linear).Abbreviation;
            // The first-station block starts at #4709, just after the four header values. Reading
            // offset + 16 reaches the centerline flag at #4725.
            int offset = 4705 + StationPayloadLegacyOffset;
            // #4706 holds the stabilizer offset written by the header, and the alignment fit uses
            // it as the stabilizer's position along the tube.
            double stabilizerStation = ReadResultParam(4706);
            double hAvg = ReadResultParam(offset);
            double zAvg = ReadResultParam(offset + 1);
            double diameter = ReadResultParam(offset + 2);
            double h0 = ReadResultParam(offset + 3);
            double h90 = ReadResultParam(offset + 4);
            double h180 = ReadResultParam(offset + 5);
            double h270 = ReadResultParam(offset + 6);
            double z0 = ReadResultParam(offset + 7);
            double z90 = ReadResultParam(offset + 8);
            double z180 = ReadResultParam(offset + 9);
            double z270 = ReadResultParam(offset + 10);
            double span0 = ReadResultParam(offset + 11);
            double span90 = ReadResultParam(offset + 12);
            double span180 = ReadResultParam(offset + 13);
            double span270 = ReadResultParam(offset + 14);
            double expectedSpan = ReadResultParam(offset + 15);
            bool centerlineUpdated = ReadResultParam(offset + 16) > 0.5;
            var stationResults = ReadStationResults(stationCount);
            TubeProbeStationAlignment stationAlignment = TubeProbeStationAlignment.FromStations(stationResults, stabilizerStation);

            HasResult = true;
            CenterText = centerlineUpdated
                ? FormattableString.Invariant($"Assigned H {hAvg:0.0000}   Z {zAvg:0.0000} {unit}")
                : FormattableString.Invariant($"Existing H used; measured H {hAvg:0.0000}   Z {zAvg:0.0000} {unit}");
            SizeText = FormattableString.Invariant($"Entered OD {diameter:0.0000} {unit}");
            SideSpanText = FormattableString.Invariant($"Expected {expectedSpan:0.0000}   0 {span0:0.0000}   90 {span90:0.0000}   180 {span180:0.0000}   270 {span270:0.0000} {unit}");
            HorizontalDeviationText = FormattableString.Invariant($"0 {h0:+0.0000;-0.0000}   90 {h90:+0.0000;-0.0000}   180 {h180:+0.0000;-0.0000}   270 {h270:+0.0000;-0.0000} {unit}");
            ZDeviationText = FormattableString.Invariant($"0 {z0:+0.0000;-0.0000}   90 {z90:+0.0000;-0.0000}   180 {z180:+0.0000;-0.0000}   270 {z270:+0.0000;-0.0000} {unit}");
            RefreshResultInsight(hAvg, zAvg, diameter, centerlineUpdated, new[] { h0, h90, h180, h270 }, new[] { z0, z90, z180, z270 }, unit, stationResults, stationAlignment);
        }

        /// <summary>
        /// Shows the station sequence, offset and probe names. The body is the status text when
        /// there is one, and the description otherwise.
        /// </summary>
        private void RefreshSetupInsight()
        {
            var metrics = new List<WizardInsightMetricVm>
            {
                new WizardInsightMetricVm(Translator.Translate("Sequence"), BuildStationSequenceText()),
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

        /// <summary>
        /// A station count below 1 is shown as one station. For example, 4 stations on an X-axis
        /// tube read "4 locations along X".
        /// </summary>
        private string BuildStationSequenceText()
        {
            int stationCount = Math.Max(1, ProbeStationCountVm.UserInput.Value);
            if (stationCount == 1)
            {
                return Translator.Translate("P1 only");
            }
            return FormattableString.Invariant($"{stationCount} locations along {GetSelectedTubeAxisWord()}");
        }

        /// <summary>
        /// Station data is passed only from the multi-station reader. The single-station path
        /// leaves stationResults and stationAlignment null, so only the shared metrics appear.
        /// </summary>
        private void RefreshResultInsight(
            double hAvg,
            double zAvg,
            double diameter,
            bool centerlineUpdated,
            IReadOnlyList<double> horizontalDeviations,
            IReadOnlyList<double> zDeviations,
            string unit,
            IReadOnlyList<TubeProbeStationResult> stationResults = null,
            TubeProbeStationAlignment stationAlignment = null)
        {
            // The largest absolute deviation in each direction. For example, H values {0.002,
            // -0.004, 0.001, 0} give 0.004.
            double maxHorizontalDeviation = MaxAbs(horizontalDeviations);
            double maxZDeviation = MaxAbs(zDeviations);
            // The hint is judged against GetReviewTolerance, so the same deviations may give a
            // move hint in one unit and none in the other.
            var alignmentHint = RotaryAlignmentHint.FromCenterDeviations(
                GetHorizontalAxisWord(),
                horizontalDeviations,
                zDeviations,
                GetReviewTolerance());
            var metrics = new List<WizardInsightMetricVm>
            {
                new WizardInsightMetricVm(
                    CenterTitle,
                    centerlineUpdated
                        ? FormattableString.Invariant($"Assigned H {hAvg:0.0000}, Z {zAvg:0.0000} {unit}")
                        : FormattableString.Invariant($"Measured H {hAvg:0.0000}, Z {zAvg:0.0000} {unit}")),
                new WizardInsightMetricVm(SizeTitle, FormattableString.Invariant($"OD {diameter:0.0000} {unit}")),
                new WizardInsightMetricVm(Translator.Translate("Max H Deviation"), FormattableString.Invariant($"{maxHorizontalDeviation:0.0000} {unit}")),
                new WizardInsightMetricVm(Translator.Translate("Max Z Deviation"), FormattableString.Invariant($"{maxZDeviation:0.0000} {unit}")),
            };
            // The center error is the negated hint move, so it reads as where the center is rather
            // than how to move it.
            if (alignmentHint.HasMoveHint)
            {
                metrics.Add(new WizardInsightMetricVm(Translator.Translate("Center Error (0 deg)"), FormatCenterError(alignmentHint, unit)));
            }
            if (stationResults != null && stationResults.Count > 1)
            {
                metrics.Add(new WizardInsightMetricVm(Translator.Translate("Probe Locations"), FormattableString.Invariant($"{stationResults.Count}")));
            }
            // The stabilizer move is inserted at index 0 so it appears first. The remaining
            // stabilizer metrics are appended at the end.
            if (stationAlignment?.HasStabilizerEstimate == true)
            {
                metrics.Insert(0, new WizardInsightMetricVm(
                    Translator.Translate("Move Stabilizer Plate Now"),
                    FormatStabilizerMove(stationAlignment, unit)));
                metrics.Add(new WizardInsightMetricVm(
                    Translator.Translate("Current Stabilizer Error"),
                    FormatStabilizerError(stationAlignment, unit)));
                metrics.Add(new WizardInsightMetricVm(Translator.Translate("Stabilizer Tube Position"), FormattableString.Invariant($"{stationAlignment.StabilizerStation:0.0000} {unit}")));
                metrics.Add(new WizardInsightMetricVm(Translator.Translate("Line Fit Residual"), FormattableString.Invariant($"{stationAlignment.MaxLineResidual:0.0000} {unit}")));
            }
            var plots = new List<WizardInsightMetricVm>
            {
                new WizardInsightMetricVm(SideSpanTitle, SideSpanText),
                new WizardInsightMetricVm(HorizontalDeviationTitle, HorizontalDeviationText),
                new WizardInsightMetricVm(ZDeviationTitle, ZDeviationText),
            };
            // The plot uses the diameter for both nominal width and height, since the tube is
            // round.
            WizardInsight.SetContent(
                Title,
                previewResultActive_ ? Translator.Translate("Preview Results") : Translator.Translate("Results"),
                string.Empty,
                metrics,
                plots,
                Enumerable.Empty<string>(),
                BuildResultPlot(diameter, diameter, horizontalDeviations, zDeviations, alignmentHint, unit),
                TubeProbeStationAlignment.BuildLocationRows(stationResults, GetHorizontalAxisWord(), unit));
        }

        /// <summary>
        /// The review tolerance is 0.25 when the active unit is "mm" and 0.01 for any other unit or
        /// no unit.
        /// </summary>
        private double GetReviewTolerance()
        {
            return activeLinearUnit_?.Abbreviation == "mm"
                ? 0.25
                : 0.01;
        }

        private string FormatLength(double value)
        {
            string displayUnit = activeLinearUnit_?.Abbreviation ?? string.Empty;
            return FormattableString.Invariant($"{value:0.####} {displayUnit}").Trim();
        }

        /// <summary>
        /// Both moves are negated, matching the per-station errors built in ReadStationResults.
        /// </summary>
        private string FormatCenterError(RotaryAlignmentHint alignmentHint, string unit)
        {
            return FormattableString.Invariant($"{alignmentHint.HorizontalAxisWord} {FormatSigned(-alignmentHint.HorizontalMove)}, Z {FormatSigned(-alignmentHint.ZMove)} {unit}");
        }

        /// <summary>
        /// Unlike the center error, the stabilizer move is shown with its sign unchanged.
        /// </summary>
        private string FormatStabilizerMove(TubeProbeStationAlignment alignment, string unit)
        {
            return FormattableString.Invariant($"{GetHorizontalAxisWord()} {FormatSigned(alignment.HorizontalMove)}, Z {FormatSigned(alignment.ZMove)} {unit}");
        }

        private string FormatStabilizerError(TubeProbeStationAlignment alignment, string unit)
        {
            return FormattableString.Invariant($"{GetHorizontalAxisWord()} {FormatSigned(alignment.HorizontalErrorAtStabilizer)}, Z {FormatSigned(alignment.ZErrorAtStabilizer)} {unit}");
        }

        /// <summary>
        /// Each row is read from 4730 + row * 9. A center fit on its four H and four Z values gives
        /// the station's error, which is the negated hint move, together with the fit residual.
        /// </summary>
        private List<TubeProbeStationResult> ReadStationResults(int count)
        {
            var results = new List<TubeProbeStationResult>(count);
            for (int row = 0; row < count; row++)
            {
                int address = StationPayloadRowStartAddress + row * StationPayloadPointValueCount;
                double station = ReadResultParam(address);
                var measuredH = new[]
                {
                    ReadResultParam(address + 1),
                    ReadResultParam(address + 2),
                    ReadResultParam(address + 3),
                    ReadResultParam(address + 4),
                };
                var measuredZ = new[]
                {
                    ReadResultParam(address + 5),
                    ReadResultParam(address + 6),
                    ReadResultParam(address + 7),
                    ReadResultParam(address + 8),
                };
                var alignmentHint = RotaryAlignmentHint.FromCenterDeviations(
                    GetHorizontalAxisWord(),
                    measuredH,
                    measuredZ,
                    GetReviewTolerance());
                results.Add(new TubeProbeStationResult(
                    row,
                    station,
                    -alignmentHint.HorizontalMove,
                    -alignmentHint.ZMove,
                    alignmentHint.Residual));
            }
            return results;
        }

        private WizardInsightPlotVm BuildResultPlot(double nominalWidth, double nominalHeight,
            IReadOnlyList<double> horizontalDeviations, IReadOnlyList<double> zDeviations,
            RotaryAlignmentHint alignmentHint, string unit)
        {
            return new WizardInsightPlotVm(
                WizardInsightPlotKind.Round,
                nominalWidth,
                nominalHeight,
                GetHorizontalAxisWord(),
                unit,
                BuildPlotPoints(horizontalDeviations, zDeviations),
                alignmentHint.HasMoveHint,
                alignmentHint.HorizontalMove,
                alignmentHint.ZMove);
        }

        /// <summary>
        /// Yields at most four points labelled by angle. The count is capped by the shorter list,
        /// so a null or empty list yields no points.
        /// </summary>
        private static IEnumerable<WizardInsightPlotPointVm> BuildPlotPoints(
            IReadOnlyList<double> horizontalDeviations,
            IReadOnlyList<double> zDeviations)
        {
            string[] labels = { "0", "90", "180", "270" };
            int count = Math.Min(labels.Length, Math.Min(horizontalDeviations?.Count ?? 0, zDeviations?.Count ?? 0));
            for (int i = 0; i < count; i++)
            {
                yield return new WizardInsightPlotPointVm(
                    labels[i],
                    horizontalDeviations[i],
                    zDeviations[i]);
            }
        }

        /// <summary>
        /// Always shows a sign except on zero. For example, 0.002 gives "+0.0020", -0.001 gives
        /// "-0.0010", and 0 gives "0.0000".
        /// </summary>
        private static string FormatSigned(double value)
        {
            return FormattableString.Invariant($"{value:+0.0000;-0.0000;0.0000}");
        }

        private string GetHorizontalAxisWord()
        {
            return rotaryAxisConfig_?.Index.Value == 3 ? "Y" : "X";
        }

        /// <summary>
        /// Repeats the axis index mapping from GenerateProgramContent. Both must stay in step, or
        /// the setup text names a different axis than the program moves.
        /// </summary>
        private string GetSelectedTubeAxisWord()
        {
            int axisIndex = rotaryAxisConfig_.Index.Value == 3 ? 1 : 2;
            if (rotaryAxisConfig_.InvertedAxis.Value)
            {
                axisIndex = axisIndex == 1 ? 3 : 4;
            }
            return GetTubeAxisWord(axisIndex);
        }

        private static string GetTubeAxisWord(int axisIndex)
        {
            return axisIndex == 1 || axisIndex == 3 ? "X" : "Y";
        }

        /// <summary>
        /// Total values the station layout occupies: the 25-value prefix plus 9 per station.
        /// </summary>
        private static int GetStationPayloadValueCount(int stationCount)
        {
            return StationPayloadRowStartOffset + (stationCount * StationPayloadPointValueCount);
        }

        /// <summary>
        /// A null or empty input gives 0 through DefaultIfEmpty, rather than an exception from Max.
        /// </summary>
        private static double MaxAbs(IEnumerable<double> values)
        {
            return (values ?? Enumerable.Empty<double>()).Select(Math.Abs).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// A parameter absent from the provider reads as 0.
        /// </summary>
        private double ReadResultParam(int address)
        {
            var parameter = paramProvider_.NumberedParameters.Lookup(address);
            return parameter.HasValue ? parameter.Value.Value : 0;
        }

        /// <summary>
        /// Covers offset indices 1 to 9 in order. Every other index, including 0, returns "0".
        /// </summary>
        private static string GetWorkOffsetCode(int index)
        {
            switch (index)
            {
                default: return "0";
                case 1: return "54";
                case 2: return "55";
                case 3: return "56";
                case 4: return "57";
                case 5: return "58";
                case 6: return "59";
                case 7: return "59.1";
                case 8: return "59.2";
                case 9: return "59.3";
            }
        }
        /// <summary>
        /// Passes this view model as the command's subject and true to lock. UnlockKeys sends
        /// false.
        /// </summary>
        public void LockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, true));
            return;
        }
        public void UnlockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, false)); //isLocked == false, to unlock
            return;
        }
    }
}
