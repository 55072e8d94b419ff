/*
 * Builds a probing program that takes a series of contacts along a search axis while stepping
 * along a travel axis, then reads the run's results back from numbered parameters and reports how
 * the contact position drifts. The user picks a probe target, the two axes and four numeric
 * inputs, and validation reruns on every change. GenerateProgramContent assembles G-code text and
 * hands it to the file handler together with the guard's MarkGenerated. The guard compares
 * BuildCurrentFingerprint against the generated program to decide whether inputs still match it.
 * When parameter 4799 changes, PopulateResultsIfCurrentRun reads the points, shifts them by the
 * run's work offset and formats drift, angle, spread and a point table. Linear inputs are
 * expressed in activeLinearUnit_, which starts as inches and switches to the user's unit on
 * activation.
 */
using DynamicData;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Attachments;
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;

namespace Solsarel.Cnc.Cam.Wizards {

   /// <summary>
   /// Owns the input state, the generated program text and the formatted results. Reactive
   /// subscriptions exist only while the view is activated, and they are disposed with the
   /// activation's disposables.
   /// </summary>
   public class ProbeAxisAlignmentWizardVm : VmBase, IGeneratedProgramWizardVm {
      public const string DescriptionText = "Jog the probe to the first search start.\r\n" +
         "Choose the search axis, travel axis, signed search distance, step delta, point count, and retract clearance.\r\n" +
         "Generate the program, switch to the machine operation workspace, and press Run.";

      private string description_ = DescriptionText;
      public string Description {
         get { return description_; }
         set { this.RaiseAndSetIfChanged(ref description_, value); }
      }

      public string GenerateTitle => Translator.Translate("Generate");
      public string ProbeTargetTitle => Translator.Translate("Probe");
      public string SearchAxisTitle => Translator.Translate("Search Axis");
      public string TravelAxisTitle => Translator.Translate("Travel Axis");
      public string GeneratedNgcTitle => Translator.Translate("Generated Program");
      public string ResultsTitle => Translator.Translate("Results");
      public string DriftTitle => Translator.Translate("Drift");
      public string AngleTitle => Translator.Translate("Angle");
      public string TravelTitle => Translator.Translate("Travel");
      public string EndpointTitle => Translator.Translate("Endpoints");
      public string SpreadTitle => Translator.Translate("Spread");
      public string PointsTitle => Translator.Translate("Points");

      public IReadOnlyList<ProbeCycleTarget> ProbeTargets { get; }
      public IReadOnlyList<ProbeAxisAlignmentChoice> SearchAxisChoices { get; }
      public IReadOnlyList<ProbeAxisAlignmentChoice> TravelAxisChoices { get; }
      public TitledDoubleTextBoxVm SearchDistanceVm { get; }
      public TitledDoubleTextBoxVm StepDeltaVm { get; }
      public TitledIntTextBoxVm CountVm { get; }
      public TitledDoubleTextBoxVm ClearanceVm { get; }

      private string debugProgramText_ = string.Empty;
      public string DebugProgramText {
         get { return debugProgramText_; }
         private set { this.RaiseAndSetIfChanged(ref debugProgramText_, value); }
      }

      private ProbeCycleTarget selectedProbeTarget_;
      public ProbeCycleTarget SelectedProbeTarget {
         get { return selectedProbeTarget_; }
         set { this.RaiseAndSetIfChanged(ref selectedProbeTarget_, value); }
      }

      private ProbeAxisAlignmentChoice selectedSearchAxis_;
      public ProbeAxisAlignmentChoice SelectedSearchAxis {
         get { return selectedSearchAxis_; }
         set { this.RaiseAndSetIfChanged(ref selectedSearchAxis_, value); }
      }

      private ProbeAxisAlignmentChoice selectedTravelAxis_;
      public ProbeAxisAlignmentChoice SelectedTravelAxis {
         get { return selectedTravelAxis_; }
         set { this.RaiseAndSetIfChanged(ref selectedTravelAxis_, value); }
      }

      private string inputStatusText_ = string.Empty;
      public string InputStatusText {
         get { return inputStatusText_; }
         private set { this.RaiseAndSetIfChanged(ref inputStatusText_, value); }
      }

      public bool HasInputStatus => !string.IsNullOrWhiteSpace(InputStatusText);
      /// <summary>
      /// Both flags mirror the guard, which is created in the constructor. The fallbacks give
      /// enabled inputs and no current program if the guard is missing.
      /// </summary>
      public bool InputsEnabled => programGuard_?.InputsEnabled ?? true;
      public bool GeneratedProgramIsCurrent => programGuard_?.GeneratedProgramIsCurrent ?? false;

      /// <summary>
      /// Assigned inside WhenActivated, so this stays null until the first activation. Each
      /// activation replaces it with a new command that is disposed with that activation.
      /// </summary>
      public ReactiveCommand<Unit, Unit> GenerateProgram { get; private set; }

      private bool hasResult_;
      public bool HasResult {
         get { return hasResult_; }
         private set { this.RaiseAndSetIfChanged(ref hasResult_, value); }
      }

      private string driftText_ = string.Empty;
      public string DriftText {
         get { return driftText_; }
         private set { this.RaiseAndSetIfChanged(ref driftText_, value); }
      }

      private string angleText_ = string.Empty;
      public string AngleText {
         get { return angleText_; }
         private set { this.RaiseAndSetIfChanged(ref angleText_, value); }
      }

      private string travelText_ = string.Empty;
      public string TravelText {
         get { return travelText_; }
         private set { this.RaiseAndSetIfChanged(ref travelText_, value); }
      }

      private string endpointText_ = string.Empty;
      public string EndpointText {
         get { return endpointText_; }
         private set { this.RaiseAndSetIfChanged(ref endpointText_, value); }
      }

      private string spreadText_ = string.Empty;
      public string SpreadText {
         get { return spreadText_; }
         private set { this.RaiseAndSetIfChanged(ref spreadText_, value); }
      }

      private string pointsText_ = string.Empty;
      public string PointsText {
         get { return pointsText_; }
         private set { this.RaiseAndSetIfChanged(ref pointsText_, value); }
      }

      /// <summary>
      /// One probed point after conversion to machine coordinates. Deviation is this point's search
      /// position minus the first point's, so the first point always has a Deviation of 0.
      /// </summary>
      private sealed class ProbeAxisAlignmentPoint {
         public double TravelMachine { get; set; }
         public double SearchMachine { get; set; }
         public double Deviation { get; set; }
      }

      /// <summary>
      /// The result block holds four summary values followed by one travel/search pair per point.
      /// With the default count of 5, that is 4 + 5 * 2 = 14 values.
      /// </summary>
      private const int SummaryValueCount = 4;
      private const int PointValueCount = 2;
      /// <summary>
      /// Caps the point count. At 45 points, the last pair is read from parameters 4709 + 44 * 2 =
      /// 4797 and 4798, just below 4799, which is watched as the run counter.
      /// </summary>
      private const int MaxPointCount = 45;

      private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
      private readonly IUnitDetailProvider units_;
      private readonly ICommandHandler<LockKeysCommand> keyLocker_;
      private readonly INcParameterProvider paramProvider_;
      private readonly IWorkOffsetController workOffsetController_;
      private readonly TiltHeadController tiltHeadController_;
      private readonly MachineAxisConfig wAxisConfig_;
      private readonly GeneratedWizardProgramGuard programGuard_;
      /// <summary>
      /// The unit the linear input values are currently expressed in. It is null only until
      /// AssignLinearUnits first runs in the constructor.
      /// </summary>
      private UnitDetail activeLinearUnit_;
      /// <summary>
      /// Last value seen at parameter 4799. Results are shown only when that parameter rises above
      /// this value.
      /// </summary>
      private double observedResultCounter_;

      public ProbeAxisAlignmentWizardVm(
         ISchedulerProvider schedulerProvider,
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
         MachineAxisConfig wAxisConfig)
         : base(schedulerProvider, translator) {
         units_ = units ?? throw new ArgumentNullException(nameof(units));
         fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));
         keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
         // The probe offset controller is only checked here and passed to BuildTargets; no field
         // keeps it.
         if (probeOffsetController == null)
            throw new ArgumentNullException(nameof(probeOffsetController));
         paramProvider_ = paramProvider ?? throw new ArgumentNullException(nameof(paramProvider));
         workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
         // The tilt head controller and the W axis config may be null. GenerateProgramContent then
         // treats the machine as having no extra axes.
         tiltHeadController_ = tiltHeadController;
         wAxisConfig_ = wAxisConfig;
         // The fingerprint delegate and the status setter let the guard read the current inputs
         // and report messages through InputStatusText.
         programGuard_ = new GeneratedWizardProgramGuard(
            SchedulerProvider,
            Translator,
            ncWorkspace,
            autoController,
            BuildCurrentFingerprint,
            text => InputStatusText = text);

         Title = Translator.Translate("Probe Axis Alignment");
         SearchDistanceVm = new TitledDoubleTextBoxVm(Translator.Translate("Search Distance"), SchedulerProvider, Translator,
            double.MinValue, double.MaxValue);
         SearchDistanceVm.SetValue(-1);
         StepDeltaVm = new TitledDoubleTextBoxVm(Translator.Translate("Step Delta"), SchedulerProvider, Translator,
            double.MinValue, double.MaxValue);
         StepDeltaVm.SetValue(1);
         // The count box accepts 2 up to int.MaxValue. The 45-point cap is enforced only by the
         // validation methods.
         CountVm = new TitledIntTextBoxVm(Translator.Translate("Point Count"), SchedulerProvider, Translator, 2, int.MaxValue);
         CountVm.SetValue(5);
         ClearanceVm = new TitledDoubleTextBoxVm(Translator.Translate("Probe Retract"), SchedulerProvider, Translator,
            0.000001, double.MaxValue);
         ClearanceVm.SetValue(0.1);

         ProbeTargets = ProbeCycleTarget.BuildTargets(Translator, probeOffsetController);
         SelectedProbeTarget = ProbeCycleTarget.GetDefaultTarget(ProbeTargets);
         // The third argument is the axis index, numbered 1 = X, 2 = Y, 3 = Z. AxisWordFromIndex
         // decodes the axis parameters of a run with the same numbering, and the equality check
         // between search and travel axes relies on it.
         SearchAxisChoices = new List<ProbeAxisAlignmentChoice> {
            new ProbeAxisAlignmentChoice("X", "X", 1),
            new ProbeAxisAlignmentChoice("Y", "Y", 2),
            new ProbeAxisAlignmentChoice("Z", "Z", 3)
         };
         SelectedSearchAxis = SearchAxisChoices.FirstOrDefault();
         // Travel offers only X and Y, matching the I/J parameter choice in
         // GenerateProgramContent.
         TravelAxisChoices = new List<ProbeAxisAlignmentChoice> {
            new ProbeAxisAlignmentChoice("X", "X", 1),
            new ProbeAxisAlignmentChoice("Y", "Y", 2)
         };
         // Defaults the travel axis to Y, which differs from the default search axis X. This gives
         // a valid pair without user action.
         SelectedTravelAxis = TravelAxisChoices.FirstOrDefault(x => x.AxisWord == "Y") ?? TravelAxisChoices.FirstOrDefault();

         // On the first call the conversion factor is 1.0, so the default values stay as they are
         // and only get the inch label and format.
         AssignLinearUnits(units_.GetUnitByAbbreviation("in"));

         this.WhenActivated(disposables => {
            // Switching to the user unit rescales every linear input, so the switch runs through
            // the guard's SuppressInvalidation wrapper. The counter snapshot taken in the same
            // step means results already present before activation are ignored.
            programGuard_.SuppressInvalidation(() => {
               AssignLinearUnits(units_.GetUserUnit(UnitDetailType.Linear));
               observedResultCounter_ = ReadResultParam(4799);
            });
            // Every change to parameter 4799 triggers a results check on the dispatcher.
            // PopulateResultsIfCurrentRun then decides whether the change is a new run.
            paramProvider_.NumberedParameters.Watch(4799)
               .ObserveOn(SchedulerProvider.Dispatcher)
               .Subscribe(_ => PopulateResultsIfCurrentRun())
               .DisposeWith(disposables);

            // Each input source is reduced to Unit so the merged stream only signals that
            // something changed. The same stream feeds both status text and the guard.
            var inputChanges = Observable.Merge(
               this.WhenAnyValue(x => x.SelectedProbeTarget).Select(_ => Unit.Default),
               this.WhenAnyValue(x => x.SelectedSearchAxis).Select(_ => Unit.Default),
               this.WhenAnyValue(x => x.SelectedTravelAxis).Select(_ => Unit.Default),
               this.WhenAnyValue(x => x.SearchDistanceVm.UserInput.Value).Select(_ => Unit.Default),
               this.WhenAnyValue(x => x.StepDeltaVm.UserInput.Value).Select(_ => Unit.Default),
               this.WhenAnyValue(x => x.CountVm.UserInput.Value).Select(_ => Unit.Default),
               this.WhenAnyValue(x => x.ClearanceVm.UserInput.Value).Select(_ => Unit.Default));

            inputChanges.ObserveOn(SchedulerProvider.Dispatcher)
               .Subscribe(_ => UpdateInputStatus())
               .DisposeWith(disposables);

            programGuard_.Activate(inputChanges, disposables);
            programGuard_.WhenAnyValue(x => x.InputsEnabled)
               .ObserveOn(SchedulerProvider.Dispatcher)
               .Subscribe(_ => this.RaisePropertyChanged(nameof(InputsEnabled)))
               .DisposeWith(disposables);
            programGuard_.WhenAnyValue(x => x.GeneratedProgramIsCurrent)
               .ObserveOn(SchedulerProvider.Dispatcher)
               .Subscribe(_ => this.RaisePropertyChanged(nameof(GeneratedProgramIsCurrent)))
               .DisposeWith(disposables);

            // The combined condition must stay in step with GetInputValidationMessage. It also
            // disables Generate while the generated program is still current, so the user must
            // change an input before regenerating.
            var canExecute = fileHandler_.EnabledObs.CombineLatest(
               this.WhenAnyValue(x => x.SelectedProbeTarget),
               this.WhenAnyValue(x => x.SelectedSearchAxis),
               this.WhenAnyValue(x => x.SelectedTravelAxis),
               this.WhenAnyValue(x => x.InputsEnabled),
               this.WhenAnyValue(x => x.GeneratedProgramIsCurrent),
               this.WhenAnyValue(x => x.SearchDistanceVm.UserInput.Value),
               this.WhenAnyValue(x => x.StepDeltaVm.UserInput.Value),
               this.WhenAnyValue(x => x.CountVm.UserInput.Value),
               this.WhenAnyValue(x => x.ClearanceVm.UserInput.Value),
               (enabled, target, searchAxis, travelAxis, inputsEnabled, generatedCurrent, search, step, count, clearance) =>
                  enabled && inputsEnabled && !generatedCurrent && target != null && target.IsValid &&
                  searchAxis != null && travelAxis != null &&
                  InputsAreValid(searchAxis, travelAxis, search, step, count, clearance))
                  .ObserveOn(SchedulerProvider.Dispatcher);

            GenerateProgram = ReactiveCommand.Create(GenerateProgramContent, canExecute).DisposeWith(disposables);
            // HasInputStatus is computed, so its change notice is raised here whenever
            // InputStatusText changes.
            this.WhenAnyValue(x => x.InputStatusText)
               .ObserveOn(SchedulerProvider.Dispatcher)
               .Subscribe(_ => this.RaisePropertyChanged(nameof(HasInputStatus)))
               .DisposeWith(disposables);

            // Computes the status once at activation, because the subscription above fires only on
            // later changes.
            UpdateInputStatus();
         });
      }

      private void AssignLinearUnits(UnitDetail newUnit) {
         // Skipping an unchanged unit avoids rescaling and reformatting values that are already
         // correct.
         if (activeLinearUnit_ == newUnit)
            return;

         var valueFormat = units_.GetValueFormat(newUnit);
         // Values are multiplied by the factor from the previous unit to the new one. Only the
         // three linear boxes are converted; the point count is unitless.
         double conversion = activeLinearUnit_?.GetConversionTo(newUnit) ?? 1.0;
         WizardHelpers.ConvertToNewFormat(SearchDistanceVm, conversion, newUnit.Abbreviation,
            valueFormat.BaseFormatString, valueFormat.BasePrecision);
         WizardHelpers.ConvertToNewFormat(StepDeltaVm, conversion, newUnit.Abbreviation,
            valueFormat.BaseFormatString, valueFormat.BasePrecision);
         WizardHelpers.ConvertToNewFormat(ClearanceVm, conversion, newUnit.Abbreviation,
            valueFormat.BaseFormatString, valueFormat.BasePrecision);
         activeLinearUnit_ = newUnit;
      }

      /// <summary>
      /// Validation reruns here because the command can be invoked without going through
      /// canExecute. A non-empty message stops generation and stays visible in the status text.
      /// </summary>
      private void GenerateProgramContent() {
         InputStatusText = GetInputValidationMessage();
         if (!string.IsNullOrWhiteSpace(InputStatusText))
            return;

         // Clears the previous results so they are not shown against a new program. They reappear
         // only after a new run updates parameter 4799.
         HasResult = false;
         var valueFormat = units_.GetValueFormat(activeLinearUnit_).BaseFormatString;
         string searchWord = SelectedSearchAxis?.AxisWord ?? "X";
         string travelWord = SelectedTravelAxis?.AxisWord ?? "Y";
         string travelParameter = travelWord == "X" ? "I" : "J";
         // This tells AppendCommit how many result values the run will store. With 5 points that
         // is 4 + 5 * 2 = 14.
         int resultValueCount = SummaryValueCount + CountVm.UserInput.Value * PointValueCount;

         TiltHeadConfig tiltHead = null;
         if (this.tiltHeadController_ != null)
            tiltHead = this.tiltHeadController_.TiltHeadConfig;

         var sb = new StringBuilder();
         sb.AppendLine("(Probe Axis Alignment)");
         WizardHelpers.AppendSingleUseProgramMarker(sb);
         WizardHelpers.AppendWorkProbeDownRequirement(sb, SelectedProbeTarget);
         sb.AppendLine(FormattableString.Invariant($"(Probe {SelectedProbeTarget?.DisplayName ?? string.Empty})"));
         sb.AppendLine(FormattableString.Invariant(
            $"(Search {searchWord}{WizardHelpers.GetDoubleAsInvariantString(SearchDistanceVm.UserInput.Value, valueFormat)} {activeLinearUnit_.Abbreviation})"));
         sb.AppendLine(FormattableString.Invariant(
            $"(Step {travelWord}{WizardHelpers.GetDoubleAsInvariantString(StepDeltaVm.UserInput.Value, valueFormat)} {activeLinearUnit_.Abbreviation})"));
         sb.AppendLine(FormattableString.Invariant($"(Points {CountVm.UserInput.Value})"));
         // Standard RS274 modal setup: XY plane, canned cycles cancelled, absolute distance,
         // cutter compensation off, units-per-minute feed.
         sb.AppendLine("G17 G80 G90 G40 G94");

         // Both values are the same length, since 0.001 in equals 0.0254 mm. Formatted with F3,
         // the output reads G64 P0.025 in millimetres and G64 P0.001 in inches.
         double blendTolerance = activeLinearUnit_.Abbreviation == "mm"
            ? 0.0254
            : 0.001;
         sb.AppendLine(FormattableString.Invariant($"G64 P{blendTolerance:F3}"));
         sb.AppendLine();
         // The unit word is chosen from the same abbreviation test, so any unit other than mm is
         // emitted as G20 inches.
         if (activeLinearUnit_.Abbreviation == "mm")
            sb.AppendLine("G21 (Units: " + activeLinearUnit_.Abbreviation + ")");
         else
            sb.AppendLine("G20 (Units: " + activeLinearUnit_.Abbreviation + ")");

         // SelectedProbeTarget is not null here because the validation above returns a message
         // when it is.
         if (SelectedProbeTarget.IsWorkProbe) {
            sb.AppendLine(FormattableString.Invariant($"M106 P{SelectedProbeTarget.AttachmentNumber} L2"));
            if (SelectedProbeTarget.EnableMCode > 0)
               sb.AppendLine(SelectedProbeTarget.EnableProbeCommand);
         } else {
            sb.AppendLine(SelectedProbeTarget.ToolOffsetCommand);
            // Extra axes are used only when the tilt head and W axis config are both present and
            // the W axis is not faked. In that case the target selects W or B, never both.
            bool machineHasAxes = tiltHead != null && wAxisConfig_ != null && !wAxisConfig_.AxisIsFaked;
            bool useWAxis = machineHasAxes && SelectedProbeTarget.UsesWAxis;
            bool useBAxis = machineHasAxes && !SelectedProbeTarget.UsesWAxis;
            double wStartValue = 0;
            if (useWAxis) {
               // The W start position is converted from the linear units of Joint1Offset into the
               // active unit. Otherwise it stays 0.
               double conversion = tiltHead.Joint1Offset.Value.LinearUnits.GetConversionTo(activeLinearUnit_);
               wStartValue = tiltHead.WPlasmaCutPosition.Value * conversion;
            }
            WizardHelpers.AppendProbeStartup(sb, SelectedProbeTarget, useWAxis, useBAxis,
               useExistingOrigin: false, centerlineMoveUsesX: true,
               centerlineMoveLabel: "paxis_alignment_move",
               wOffsetValue: WizardHelpers.GetDoubleAsInvariantString(wStartValue, valueFormat));
         }

         sb.AppendLine();
         // With the defaults (search X, travel Y) the line has the form "<probe command> X-1 J1 P5
         // R0.1", with values in the active unit's format. The 8 passed to GetProbeCommand is the
         // same mode that PopulateResultsIfCurrentRun requires.
         sb.AppendLine(FormattableString.Invariant(
            $"{SelectedProbeTarget.GetProbeCommand(8)} {searchWord}{WizardHelpers.GetDoubleAsInvariantString(SearchDistanceVm.UserInput.Value, valueFormat)} {travelParameter}{WizardHelpers.GetDoubleAsInvariantString(StepDeltaVm.UserInput.Value, valueFormat)} P{CountVm.UserInput.Value} R{WizardHelpers.GetDoubleAsInvariantString(ClearanceVm.UserInput.Value, valueFormat)}"));
         // Commits resultValueCount values under mode 8, so the result block matches the count
         // that PopulateResultsIfCurrentRun checks at parameter 4704.
         WizardResultScratch.AppendCommit(sb, 8, "#<_value>", resultValueCount);
         if (SelectedProbeTarget.DisableMCode > 0)
            sb.AppendLine(SelectedProbeTarget.DisableProbeCommand);
         sb.AppendLine("M2");

         string programText = sb.ToString();
         DebugProgramText = programText;
         // The guard's MarkGenerated is passed into the file command as its fourth argument.
         fileHandler_.Execute(new CreateNcFileCommand(
            programText,
            "axisalign",
            null,
            programGuard_.MarkGenerated));
      }

      /// <summary>
      /// Doubles use the R format so any change, even in the last digit, alters the fingerprint.
      /// The probe target is identified by its attachment, tool number and G-code family, not by
      /// its display name.
      /// </summary>
      private string BuildCurrentFingerprint() {
         return FormattableString.Invariant(
            $"{activeLinearUnit_?.Abbreviation}|{SelectedProbeTarget?.AttachmentNumber}|{SelectedProbeTarget?.ToolNumber}|{SelectedProbeTarget?.GcodeFamily}|{SelectedSearchAxis?.AxisWord}|{SelectedTravelAxis?.AxisWord}|{SearchDistanceVm.UserInput.Value:R}|{StepDeltaVm.UserInput.Value:R}|{CountVm.UserInput.Value}|{ClearanceVm.UserInput.Value:R}");
      }

      /// <summary>
      /// Applies four filters in order: the counter at 4799 must rise, 4700 must round to 1, 4701
      /// must round to 8, and 4704 must report at least four values. The counter is stored before
      /// the later checks, so a run rejected by them is still treated as seen.
      /// </summary>
      private void PopulateResultsIfCurrentRun() {
         double counter = ReadResultParam(4799);
         if (counter <= observedResultCounter_)
            return;
         observedResultCounter_ = counter;

         if ((int)Math.Round(ReadResultParam(4700)) != 1)
            return;

         int mode = (int)Math.Round(ReadResultParam(4701));
         if (mode != 8)
            return;

         int valueCount = (int)Math.Round(ReadResultParam(4704));
         if (valueCount < SummaryValueCount)
            return;
         // Results are labelled in the user's current unit, not in activeLinearUnit_.
         string linearUnit = units_.GetUserUnit(UnitDetailType.Linear).Abbreviation;
         var angularUnit = units_.GetUserUnit(UnitDetailType.Angular);
         int requestedPointCount = (int)Math.Round(ReadResultParam(4705));
         // Takes the smaller of the requested count and what the stored values can hold. For
         // example, 14 values allow (14 - 4) / 2 = 5 points, so a request of 6 shows 5. A negative
         // request makes the list empty, and the method returns with the earlier result fields
         // unchanged.
         int availablePointCount = Math.Max(0, (valueCount - SummaryValueCount) / PointValueCount);
         int pointCount = Math.Min(requestedPointCount, availablePointCount);
         string travelWord = AxisWordFromIndex(ReadResultParam(4707));
         string searchWord = AxisWordFromIndex(ReadResultParam(4706));
         int workOffsetIndex = (int)Math.Round(ReadResultParam(4708));
         var points = ReadPoints(pointCount, workOffsetIndex, travelWord, searchWord, units_.GetUserUnit(UnitDetailType.Linear), angularUnit);
         if (points.Count == 0)
            return;

         var first = points[0];
         var last = points[points.Count - 1];
         // Drift and span come from the two endpoints only. Intermediate points affect only the
         // deviation spread.
         double drift = last.SearchMachine - first.SearchMachine;
         double travelSpan = last.TravelMachine - first.TravelMachine;
         // For example, a drift of 0.01 over a travel span of 10 gives about +0.0573 deg. A
         // negative span yields an angle near ±180, and a zero span is reported as 0.
         double angle = travelSpan == 0 ? 0 : Math.Atan2(drift, travelSpan) * 180.0 / Math.PI;
         // The first point's deviation is 0, so the minimum is at most 0, the maximum at least 0,
         // and the spread is never negative.
         double minDeviation = points.Min(x => x.Deviation);
         double maxDeviation = points.Max(x => x.Deviation);
         double spread = maxDeviation - minDeviation;
         string offsetName = GetWorkOffsetName(workOffsetIndex);

         HasResult = true;
         DriftText = FormattableString.Invariant(
            $"{searchWord} {drift:+0.0000;-0.0000} {linearUnit}");
         AngleText = FormattableString.Invariant($"{angle:+0.0000;-0.0000} deg");
         TravelText = FormattableString.Invariant(
            $"{travelWord} span {travelSpan:+0.0000;-0.0000} {linearUnit}   points {requestedPointCount}   offset {offsetName}");
         EndpointText = FormattableString.Invariant(
            $"first {travelWord} {first.TravelMachine:0.0000}, {searchWord} {first.SearchMachine:0.0000}   last {travelWord} {last.TravelMachine:0.0000}, {searchWord} {last.SearchMachine:0.0000} {linearUnit}");
         SpreadText = FormattableString.Invariant(
            $"{searchWord} min dev {minDeviation:+0.0000;-0.0000}   max dev {maxDeviation:+0.0000;-0.0000}   spread {spread:0.0000} {linearUnit}");
         PointsText = BuildPointsText(points, travelWord, searchWord, linearUnit);
      }

      /// <summary>
      /// Point i is read from parameters 4709 + 2i (travel) and 4710 + 2i (search). Both values are
      /// converted to machine positions before the deviation from the first point is taken.
      /// </summary>
      private List<ProbeAxisAlignmentPoint> ReadPoints(int count, int workOffsetIndex, string travelAxis, string searchAxis,
         UnitDetail linearUnit, UnitDetail angularUnit) {
         var points = new List<ProbeAxisAlignmentPoint>(count);
         double firstSearch = 0;
         for (int i = 0; i < count; i++) {
            int base1Index = 4709 + i * PointValueCount;
            double travel = ReadResultParam(base1Index);
            double search = ReadResultParam(base1Index + 1);
            double travelMachine = ResolveMachinePosition(workOffsetIndex, travelAxis, travel, linearUnit, angularUnit);
            double searchMachine = ResolveMachinePosition(workOffsetIndex, searchAxis, search, linearUnit, angularUnit);
            if (i == 0)
               firstSearch = searchMachine;
            points.Add(new ProbeAxisAlignmentPoint {
               TravelMachine = travelMachine,
               SearchMachine = searchMachine,
               Deviation = searchMachine - firstSearch
            });
         }
         return points;
      }

      private string BuildPointsText(IReadOnlyList<ProbeAxisAlignmentPoint> points, string travelAxis, string searchAxis, string unit) {
         var sb = new StringBuilder();
         // Each row shows the 1-based point number, the two machine positions at width 10 with
         // four decimals, and the signed deviation from point 1.
         sb.AppendLine(FormattableString.Invariant($"#   Machine Position ({unit})             d{searchAxis} from P1 ({unit})"));
         for (int i = 0; i < points.Count; i++) {
            var point = points[i];
            sb.AppendLine(FormattableString.Invariant(
               $"{i + 1,2}  {travelAxis} {point.TravelMachine,10:0.0000}  {searchAxis} {point.SearchMachine,10:0.0000}  {point.Deviation,10:+0.0000;-0.0000}"));
         }
         return sb.ToString();
      }

      private void UpdateInputStatus() {
         InputStatusText = GetInputValidationMessage();
      }

      /// <summary>
      /// Rounds before matching, so 1.9999 reads as Y. Any index outside 1 to 3 gives "?".
      /// </summary>
      private static string AxisWordFromIndex(double axisIndex) {
         switch ((int)Math.Round(axisIndex)) {
            case 1: return "X";
            case 2: return "Y";
            case 3: return "Z";
            default: return "?";
         }
      }

      /// <summary>
      /// Returns the first failing rule, or an empty string when every input is valid. The numeric
      /// rules must be kept identical to InputsAreValid, which drives the Generate button.
      /// </summary>
      private string GetInputValidationMessage() {
         if (SelectedProbeTarget == null)
            return Translator.Translate("No probe is available.");
         if (!SelectedProbeTarget.IsValid)
            return SelectedProbeTarget.InvalidReason;
         if (SelectedSearchAxis == null)
            return Translator.Translate("Select a search axis.");
         if (SelectedTravelAxis == null)
            return Translator.Translate("Select a travel axis.");
         if (SelectedSearchAxis.AxisIndex == SelectedTravelAxis.AxisIndex)
            return Translator.Translate("Search and travel axes must be different.");
         if (SearchDistanceVm.UserInput.Value == 0)
            return Translator.Translate("Search distance must be nonzero.");
         if (StepDeltaVm.UserInput.Value == 0)
            return Translator.Translate("Step delta must be nonzero.");
         if (CountVm.UserInput.Value < 2)
            return Translator.Translate("Point count must be two or greater.");
         if (CountVm.UserInput.Value > MaxPointCount)
            return Translator.Translate("Point count must be forty-five or less.");
         if (ClearanceVm.UserInput.Value <= 0)
            return Translator.Translate("Probe retract must be greater than zero.");
         return string.Empty;
      }

      /// <summary>
      /// This is the boolean twin of GetInputValidationMessage, used in the canExecute stream where
      /// the axes are already known to be non-null.
      /// </summary>
      private static bool InputsAreValid(ProbeAxisAlignmentChoice searchAxis, ProbeAxisAlignmentChoice travelAxis,
                                        double search, double step, int count, double clearance) {
         return search != 0
             && searchAxis.AxisIndex != travelAxis.AxisIndex
             && step != 0
             && count >= 2 && count <= MaxPointCount
             && clearance > 0;
      }

      /// <summary>
      /// A missing parameter reads as 0. A missing 4799 therefore never exceeds a non-negative
      /// counter, and a missing mode fails the check for 8.
      /// </summary>
      private double ReadResultParam(int address) {
         var param = paramProvider_.NumberedParameters.Lookup(address);
         return param.HasValue ? param.Value.Value : 0;
      }

      /// <summary>
      /// Falls back to P followed by the index, so an unknown index 2 is shown as P2.
      /// </summary>
      private string GetWorkOffsetName(int index) {
         var offset = workOffsetController_.GetIndexedOffset(index);
         return offset?.Name ?? FormattableString.Invariant($"P{index}");
      }

      /// <summary>
      /// Adds the work offset's coordinate on that axis, converted to the given units, to the
      /// stored work position. If the offset or the axis word is not found, the work position is
      /// returned unchanged.
      /// </summary>
      private double ResolveMachinePosition(int workOffsetIndex, string axisWord, double workPosition,
                                           UnitDetail linearUnit, UnitDetail angularUnit) {
         var workOffset = workOffsetController_.GetIndexedOffset(workOffsetIndex);
         if (workOffset == null)
            return workPosition;

         int axisIndex = GetAxisIndex(axisWord);
         if (axisIndex < 0)
            return workPosition;

         var inCurrentUnits = workOffset.GetInNewUnits(linearUnit, angularUnit);
         return workPosition + inCurrentUnits.Offset.Position[axisIndex];
      }

      /// <summary>
      /// Matches the axis word case-insensitively against MachineStrings.AxisNames and returns its
      /// position there, or -1 for a blank or unknown word.
      /// </summary>
      private static int GetAxisIndex(string axisWord) {
         if (string.IsNullOrWhiteSpace(axisWord))
            return -1;
         for (int i = 0; i < MachineStrings.AxisNames.Length; i++) {
            if (string.Equals(MachineStrings.AxisNames[i], axisWord, StringComparison.OrdinalIgnoreCase))
               return i;
         }
         return -1;
      }

      /// <summary>
      /// Both calls pass this view model as the owner of the lock, with true to lock and false to
      /// unlock.
      /// </summary>
      public void LockKeys() {
         keyLocker_.Execute(new LockKeysCommand(this, true));
      }

      public void UnlockKeys() {
         keyLocker_.Execute(new LockKeysCommand(this, false));
      }
   }
}
