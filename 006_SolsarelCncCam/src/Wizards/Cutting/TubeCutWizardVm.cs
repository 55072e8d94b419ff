/*
 * Builds a CNC program for cutting round tube into parts, from common parameters and a list of
 * parts, and hands the text to a file-creation command. The constructor creates numeric input view
 * models with their allowed ranges and adds one starting part. Activation converts lengths to the
 * user's linear unit, binds the part list for display, builds the commands and locks keys.
 * GenerateProgram runs the program writer: a header, then for each copy of each part
 * AppendPartCuts emits an end cut and a chuck cut. Both cuts pierce through AppendPierce and
 * rotate the tube on B. A running Vector3 position is threaded through these calls, and each one
 * returns the Y where the next one starts.
 */
using DynamicData;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Workspaces;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Selection;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;

namespace Solsarel.Cnc.Cam.Wizards.Cutting
{
    public class TubeCutWizardVm : VmBase, IHasMenuEntries
    {
        /// <summary>
        /// Class-level torch and height-control words. AppendEndCut and AppendChuckCut declare
        /// local constants with the same names and values, which hide these inside those methods.
        /// </summary>
        private const string THC_ON_STR = "M130 (THC On)";
        private const string THC_OFF_STR = "M131 (THC Off)";
        private const string TORCH_OFF_STR = "M105 (Torch Off)";
        private const string TORCH_ON_STR = "M103 (Torch On)";
        private const string TORCH_OFF_BLOCK_STR = "M105 P1 (Torch Off)";
        /// <summary>
        /// Named parameters written into the program text as they are, so the interpreter reads
        /// their values when the program runs, not when it is generated.
        /// </summary>
        private const string HAL_CUT_FEED_STR = "#<_hal[cut-feed]>";
        private const string HAL_CUT_VOLT_STR = "#<_hal[cut-voltage]>";
        /// <summary>
        /// Depends on #&lt;pdz&gt;, which only AppendPierce assigns, so any line that uses this
        /// string must come after a pierce in the program.
        /// </summary>
        private const string HAL_CUT_HEIGHT_STR = "[ #<_hal[cut-height]> + #<pdz> ]";
        private const string HAL_PIERCE_HEIGHT_STR = "#<_hal[pierce-height]>";
        private const string HAL_RAPID_HEIGHT_STR = "#<_hal[rapid-height]>";
        private const string HAL_ATT_RAPID_HEIGHT_STR = "#<_hal[att-raph]>";
        private const string HAL_ATT_OP_HEIGHT_STR = "#<_hal[att-oph]>";
        private const string HAL_ATT_PLUNGE_FEED_STR = "#<_hal[att-pfeed]>";
        private const string HAL_ATT_FEED_STR = "#<_hal[att-feed]>";
        private const string THC_ON_STR_NOHAL = "M130 (THC On)";
        private const string THC_OFF_STR_NOHAL = "M131 (THC Off)";
        private const string TORCH_OFF_STR_NOHAL = "M105 (Torch Off)";
        private const string TORCH_ON_STR_NOHAL = "M103 (Torch On)";
        /// <summary>
        /// The tolerance argument passed to IsEqual in every zero test on a length in this class.
        /// </summary>
        public static readonly double CUT_EQUALITY_SCALED_VARIANCE = Math.Pow(10, 5);

        /// <summary>
        /// Mutable source of parts that the commands edit; the UI and the generator read it through
        /// the bound partsRo_.
        /// </summary>
        private readonly DynamicData.SourceList<TubePartVm> parts_ = new SourceList<TubePartVm>();
        private readonly Solsarel.Core.Command.ICommandHandler<Solsarel.Cnc.Interp.Gui.CreateNcFileCommand> fileHandler_;
        private readonly Solsarel.Core.Units.IUnitDetailProvider units_;
        private readonly System.Collections.Generic.IEnumerable<Solsarel.Core.Menus.IMenuEntry> tubeCutMenuEntries_;
        private readonly Solsarel.Core.Command.ICommandHandler<Solsarel.Core.Gui.LockKeysCommand> keyLocker_;
        private Solsarel.Core.Units.UnitDetail activeLinearUnit_;
        private string imagePath_ = "Images/probe_level_wiz.png";
        private string debugProgramText_ = string.Empty;
        /// <summary>
        /// Next number given to a default part description; ClearPartList resets it to 1.
        /// </summary>
        private int newPartCounter_ = 1;
        /// <summary>
        /// Assigned by Bind during activation and updated on the dispatcher, so it follows parts_
        /// only after activation has run.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyObservableCollection<TubePartVm> partsRo_;

        public string AddPartTitle => Translator.Translate("Add Part");
        public string ClearAllPartsTitle => Translator.Translate("Clear Part List");
        public string DeletePartTitle => Translator.Translate("Delete Part");
        public string UpdateLengthCorrectionsTitle => Translator.Translate("Update All Parts");
        public string CommonParametersTitle => Translator.Translate("Common Parameters");
        public string PartsTitle => Translator.Translate("Parts");
        public string GenerateTitle => Translator.Translate("Generate Program");
        public string GeneratedNgcTitle => Translator.Translate("Generated Program");
        public string ImagePath { get => imagePath_; set => this.RaiseAndSetIfChanged(ref imagePath_, value); }
        /// <summary>
        /// Holds a copy of the last generated program text, set just before the file command runs.
        /// </summary>
        public string DebugProgramText { get => debugProgramText_; set => this.RaiseAndSetIfChanged(ref debugProgramText_, value); }
        public Solsarel.Tech.Plasma.Gui.Selection.MultiplePlasmaTechRepositorySelectionVm PlasmaTechSelectionVm { get; }
        public Solsarel.Core.Gui.TitledValueVm<string> NestNameVm { get; }
        public Solsarel.Core.Gui.TitledDoubleTextBoxVm TubeDiameterVm { get; }
        public Solsarel.Core.Gui.TitledDoubleTextBoxVm PartSpacingVm { get; }
        public Solsarel.Core.Gui.TitledDoubleTextBoxVm LeadInLengthVm { get; }
        public Solsarel.Core.Gui.TitledDoubleTextBoxVm LeadOutLengthVm { get; }
        public Solsarel.Core.Gui.TitledDoubleTextBoxVm OvercutLengthVm { get; }
        public Solsarel.Core.Gui.TitledDoubleTextBoxVm LengthCorrectionVm { get; }
        public Solsarel.Core.Gui.TitledDoubleTextBoxVm CoolantDwellSecondsVm { get; }
        public Solsarel.Core.Gui.TitledValueVm<bool> PauseBetweenCutsVm { get; }
        public ReactiveCommand<Unit, Unit> GenerateProgram { get; private set; }
        public ReactiveCommand<Unit, Unit> AddPart { get; private set; }
        public ReactiveCommand<TubePartVm, Unit> DeletePart { get; private set; }
        public ReactiveCommand<Unit, Unit> ClearPartList { get; private set; }
        public ReactiveCommand<Unit, Unit> UpdateAllLengthCorrections { get; private set; }
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<TubePartVm> Parts => this.partsRo_;

        public TubeCutWizardVm(
            ISchedulerProvider schedulerProvider,
            Solsarel.Core.Translation.ITranslationProvider translator,
            Solsarel.Core.Units.IUnitDetailProvider units,
            Solsarel.Core.Command.ICommandHandler<Solsarel.Cnc.Interp.Gui.CreateNcFileCommand> fileHandler,
            System.Collections.Generic.IEnumerable<Solsarel.Core.Menus.IMenuEntry> tubeCutMenuEntries,
            Solsarel.Tech.Plasma.Gui.Selection.MultiplePlasmaTechRepositorySelectionVm plasmaTechVm,
            Solsarel.Core.Command.ICommandHandler<Solsarel.Core.Gui.LockKeysCommand> keyLocker) : base(schedulerProvider, translator)
        {
            this.fileHandler_ = fileHandler ?? throw new System.ArgumentNullException(nameof(fileHandler));
            this.units_ = units ?? throw new System.ArgumentNullException(nameof(units));
            // Not null-checked, unlike the other dependencies; the menu methods test it for null
            // instead.
            this.tubeCutMenuEntries_ = tubeCutMenuEntries;
            this.PlasmaTechSelectionVm = plasmaTechVm ?? throw new System.ArgumentNullException(nameof(plasmaTechVm));
            this.keyLocker_ = keyLocker ?? throw new System.ArgumentNullException(nameof(keyLocker));
            this.Title = this.Translator.Translate("Tube Cut Wizard");

            this.NestNameVm = new Solsarel.Core.Gui.TitledValueVm<string>()
            {
                Title = this.Translator.Translate("Nest Name")
            };
            // The nest name becomes the first header comment, with ".ngc" appended.
            this.NestNameVm.Value = this.Translator.Translate("New nest");

            // The minimum is just above zero because the radius divides the overcut length in the
            // cut methods and feeds the pierce offsets.
            this.TubeDiameterVm = new Solsarel.Core.Gui.TitledDoubleTextBoxVm(
                this.Translator.Translate("Tube Outside Diameter"),
                this.SchedulerProvider,
                this.Translator,
                0.000001,
                double.MaxValue);

            this.PartSpacingVm = new Solsarel.Core.Gui.TitledDoubleTextBoxVm(
                this.Translator.Translate("Part Spacing"),
                this.SchedulerProvider,
                this.Translator,
                0,
                double.MaxValue);

            this.LeadInLengthVm = new Solsarel.Core.Gui.TitledDoubleTextBoxVm(
                this.Translator.Translate("Lead In Length"),
                this.SchedulerProvider,
                this.Translator,
                0,
                double.MaxValue);

            this.LeadOutLengthVm = new Solsarel.Core.Gui.TitledDoubleTextBoxVm(
                this.Translator.Translate("Lead Out Length"),
                this.SchedulerProvider,
                this.Translator,
                0,
                double.MaxValue);

            this.OvercutLengthVm = new Solsarel.Core.Gui.TitledDoubleTextBoxVm(
                this.Translator.Translate("Overcut Length"),
                this.SchedulerProvider,
                this.Translator,
                0,
                double.MaxValue);
            
            // The only linear field with no lower bound, since a correction can shorten a part as
            // well as lengthen it.
            this.LengthCorrectionVm = new Solsarel.Core.Gui.TitledDoubleTextBoxVm(
                this.Translator.Translate("Length Correction"),
                this.SchedulerProvider,
                this.Translator,
                double.MinValue,
                double.MaxValue);
            
            this.CoolantDwellSecondsVm = new Solsarel.Core.Gui.TitledDoubleTextBoxVm(
                this.Translator.Translate("Coolant Dwell"),
                this.SchedulerProvider,
                this.Translator,
                0,
                double.MaxValue);

            // The dwell is formatted as a time value and is not a linear field, so
            // AssignLinearUnits never converts it.
            Solsarel.Core.Units.ValueFormat timeFormat = this.units_.GetValueFormat(this.units_.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Time));
            this.CoolantDwellSecondsVm.SetValueFormat(timeFormat.BaseFormatString, timeFormat.BasePrecision);
            this.CoolantDwellSecondsVm.SetValue(10);
            this.CoolantDwellSecondsVm.SetDisplayUnits(this.units_.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Time).Abbreviation);

            this.PauseBetweenCutsVm = new Solsarel.Core.Gui.TitledValueVm<bool>()
            {
                Title = this.Translator.Translate("Pause Between Parts")
            };

            // Defaults are entered in inches: activeLinearUnit_ is still null, so the conversion
            // factor is 1. Activation then converts from inches to the user's unit.
            this.AssignLinearUnits(this.units_.GetUnitByAbbreviation("in"));
            this.AddNewPartVm();

            // Runs on every activation; the subscriptions and commands created here are disposed
            // when the view deactivates.
            this.WhenActivated((disposables) =>
            {
                PlasmaTechSelectionVm.SummaryIsVisible = false;
                this.AssignLinearUnits(this.units_.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Linear));

                // ObserveOn moves change sets to the dispatcher, so partsRo_ is only changed on
                // the UI thread.
                this.parts_.Connect()
                    .ObserveOn(this.SchedulerProvider.Dispatcher)
                    .Bind(out partsRo_)
                    .Subscribe()
                    .DisposeWith(disposables);

                // CombineLatest emits nothing until each of the seven sources has produced a
                // value. After that it re-evaluates whenever any of them changes. The range test
                // matches the guard at the start of GenerateProgramContent.
                var canGenerate = this.fileHandler_.EnabledObs
                    .CombineLatest(
                        this.TubeDiameterVm.UserInput.WhenAnyValue((x) => x.Value),
                        this.PartSpacingVm.UserInput.WhenAnyValue((x) => x.Value),
                        this.LeadInLengthVm.UserInput.WhenAnyValue((x) => x.Value),
                        this.LeadOutLengthVm.UserInput.WhenAnyValue((x) => x.Value),
                        this.OvercutLengthVm.UserInput.WhenAnyValue((x) => x.Value),
                        this.CoolantDwellSecondsVm.UserInput.WhenAnyValue((x) => x.Value),
                        (enabled, tubeDiameter, partSpacing, leadIn, leadOut, overcut, coolantDwell) => enabled
                            && tubeDiameter > 0
                            && partSpacing >= 0
                            && leadIn >= 0
                            && leadOut >= 0
                            && overcut >= 0
                            && coolantDwell >= 0)
                    .ObserveOn(this.SchedulerProvider.Dispatcher);

                // Runs synchronously, so the program is written and the file command issued before
                // Execute completes.
                this.GenerateProgram = ReactiveCommand
                    .Create(() =>
                    {
                        this.GenerateProgramContent();
                    }, canGenerate)
                    .DisposeWith(disposables);

                this.AddPart = ReactiveCommand
                    .Create(() =>
                    {
                        this.AddNewPartVm();
                    })
                    .DisposeWith(disposables);

                // Clearing, resetting the counter and adding a part leaves one part named with
                // number 1, so the list is never empty after this command.
                this.ClearPartList = ReactiveCommand
                    .Create(() =>
                    {
                        this.parts_.Clear();
                        this.newPartCounter_ = 1;
                        this.AddNewPartVm();
                    })
                    .DisposeWith(disposables);

                // Removing the last part empties the list. The generator then writes only the
                // header, preamble and footer.
                this.DeletePart = ReactiveCommand
                    .Create((TubePartVm part) =>
                    {
                        this.parts_.Remove(part);
                    })
                    .DisposeWith(disposables);

                // Copies the common correction into each part's own field; later changes to the
                // common value do not reach the parts until this runs again.
                this.UpdateAllLengthCorrections = ReactiveCommand
                    .Create(() =>
                    {
                        foreach (var part in this.parts_.Items)
                        {
                            part.PartLengthCorrectionVm.SetValue(this.LengthCorrectionVm.UserInput.Value);
                        }
                    })
                    .DisposeWith(disposables);
                
                // Automatically lock keys during wizard
                new DisposableKeyLocker(this.keyLocker_).DisposeWith(disposables).Lock();
            });
        }

        /// <summary>
        /// Gives each new part a numbered default description, for example "New Part 3" when the
        /// counter is 3, then increments the counter.
        /// </summary>
        private void AddNewPartVm()
        {
            var part = new TubePartVm(this.SchedulerProvider, this.Translator, this.units_);
            part.DescriptionVm.Value = this.Translator.Translate("New Part ") + this.newPartCounter_.ToString();
            this.newPartCounter_ += 1;
            this.parts_.Add(part);
        }

        /// <summary>
        /// Does nothing when the unit is the same object as the current one, so repeated
        /// activations in the same unit do not rescale values again.
        /// </summary>
        private void AssignLinearUnits(Solsarel.Core.Units.UnitDetail newUnit)
        {
            if (this.activeLinearUnit_ != newUnit)
            {
                Solsarel.Core.Units.ValueFormat newUnitFormat = this.units_.GetValueFormat(newUnit);
                // On the first call there is no current unit, so the factor is 1 and the values
                // are only reformatted.
                double conversion = this.activeLinearUnit_?.GetConversionTo(newUnit) ?? 1;

                // The same factor, abbreviation and format go to each of the six linear fields,
                // keeping them in one unit.
                WizardHelpers.ConvertToNewFormat(this.TubeDiameterVm, conversion, newUnit.Abbreviation, newUnitFormat.BaseFormatString, newUnitFormat.BasePrecision);
                WizardHelpers.ConvertToNewFormat(this.PartSpacingVm, conversion, newUnit.Abbreviation, newUnitFormat.BaseFormatString, newUnitFormat.BasePrecision);
                WizardHelpers.ConvertToNewFormat(this.LeadInLengthVm, conversion, newUnit.Abbreviation, newUnitFormat.BaseFormatString, newUnitFormat.BasePrecision);
                WizardHelpers.ConvertToNewFormat(this.LeadOutLengthVm, conversion, newUnit.Abbreviation, newUnitFormat.BaseFormatString, newUnitFormat.BasePrecision);
                WizardHelpers.ConvertToNewFormat(this.OvercutLengthVm, conversion, newUnit.Abbreviation, newUnitFormat.BaseFormatString, newUnitFormat.BasePrecision);
                WizardHelpers.ConvertToNewFormat(this.LengthCorrectionVm, conversion, newUnit.Abbreviation, newUnitFormat.BaseFormatString, newUnitFormat.BasePrecision);
                this.activeLinearUnit_ = newUnit;
            }
        }

        /// <summary>
        /// Writes the whole program into one StringBuilder in a fixed order: header comments,
        /// preamble, per-part cuts with optional spacing moves and pauses, then the footer.
        /// </summary>
        private void GenerateProgramContent()
        {
            // Repeats the range checks of canGenerate, leaving the program unchanged if the values
            // changed after the command was enabled.
            if (this.TubeDiameterVm.UserInput.Value <= 0 || 
                this.PartSpacingVm.UserInput.Value < 0 ||
                this.LeadInLengthVm.UserInput.Value < 0 ||
                this.LeadOutLengthVm.UserInput.Value < 0 ||
                this.OvercutLengthVm.UserInput.Value < 0 ||
                this.CoolantDwellSecondsVm.UserInput.Value < 0)
            {
                return;
            }
            
            StringBuilder sb = new StringBuilder();

            // Z starts at the tube's outer surface, half the diameter; for a diameter of 2 that is
            // 1.000.
            Vector3 currentPosition = new Vector3(0, 0, this.TubeDiameterVm.UserInput.Value * 0.5);

            this.AppendComment(sb, this.NestNameVm.Value + ".ngc");
            this.AppendComment(sb, "Profile=Round");
            this.AppendComment(sb, FormattableString.Invariant($"Diameter={this.TubeDiameterVm.UserInput.Value:F3}"));
            this.WriteConsumables(sb);
            sb.AppendLine();
            // Sets the modal state before any motion; the later cut lines restate G90 or G94 where
            // they switch modes.
            sb.AppendLine("G17 G80 G90 G40 G54 G94");
            sb.AppendLine("M106 P0");
            sb.AppendLine("G53 G00 Z0.0");
            sb.AppendLine("X0.0 Y0.0");
            // Rapid height is measured from the tube surface, so the radius is added to the
            // runtime rapid height.
            sb.AppendLine(FormattableString.Invariant($"Z[{TubeCutWizardVm.HAL_RAPID_HEIGHT_STR} + {currentPosition.Z:F3} ]"));
            sb.AppendLine("M08");
            // G04 P takes the dwell value with one decimal, for example 10 seconds becomes "G04
            // P10.0", after M08 and before the first cut.
            sb.AppendLine(FormattableString.Invariant($"G04 P{this.CoolantDwellSecondsVm.UserInput.Value:F1}"));

            // Each part is emitted once per unit of its quantity; a part whose quantity is zero or
            // less emits nothing.
            for (int i = 0; i < this.partsRo_.Count; i += 1)
            {
                TubePartVm part = this.partsRo_[i];
                for (int j = 0; j < part.QuantityVm.UserInput.Value; j += 1)
                {
                    sb.AppendLine();
                    this.AppendComment(sb, $"{part.DescriptionVm.Value} - No. {j + 1}");
                    // For two parts where the second has quantity 3, isFirstPart is true only at
                    // i=0, j=0 and isLastPart only at i=1, j=2.
                    var isFirstPart = i == 0 && j == 0;
                    var isLastPart = i == this.partsRo_.Count - 1 && j == part.QuantityVm.UserInput.Value - 1;
                    // The returned position replaces the running one, so the next copy starts
                    // where this copy's chuck cut ended.
                    currentPosition = this.AppendPartCuts(currentPosition, this.partsRo_[i], sb, isFirstPart, isLastPart);

                    // A positive spacing moves the tube back by that amount after each copy,
                    // between the same M150/M151 P7 Q1 pair used around the Y move in
                    // AppendPartCuts.
                    if (this.PartSpacingVm.UserInput.Value > 0)
                    {
                        currentPosition -= new Vector3(0, this.PartSpacingVm.UserInput.Value, 0);
                        sb.AppendLine($"M150 P7 Q1");
                        sb.AppendLine(FormattableString.Invariant($"G00 Y{currentPosition.Y:F3}"));
                        sb.AppendLine($"M151 P7 Q1");
                    }

                    // The pause comes after the spacing move, so the operator stops with the tube
                    // already placed for the next part.
                    if (this.PauseBetweenCutsVm.Value)
                    {
                        sb.AppendLine();
                        sb.AppendLine("M00 (Wait for operator)");
                    }
                }
            }

            // Footer: coolant off, retract to machine Z0, then end of program.
            sb.AppendLine();
            sb.AppendLine("M09");
            sb.AppendLine("G90 G53 G00 Z0.0");
            sb.AppendLine("M02");

            // The same text goes to DebugProgramText and to the file command.
            this.DebugProgramText = sb.ToString();
            this.fileHandler_.Execute(new Solsarel.Cnc.Interp.Gui.CreateNcFileCommand(sb.ToString()));
        }

        /// <summary>
        /// Writes header comments only when a cut setting is active. Each of material, thickness,
        /// consumables and quality is written on its own when present.
        /// </summary>
        private void WriteConsumables(StringBuilder sb)
        {
            Solsarel.Tech.Plasma.PlasmaTechSelectionState tech = this.PlasmaTechSelectionVm.SelectedPlasmaTechRepository?.TechSelectionController?.TechSelection;
            
            if (tech?.ActiveCutSetting != null)
            {
                if (tech?.ActiveMaterial != null)
                {
                    this.AppendComment(sb, "Material=" + tech.ActiveMaterial.Abbreviation.ToUpperInvariant());
                }
                if (tech?.ActiveThickness != null)
                {
                    this.AppendComment(sb, FormattableString.Invariant($"Thickness={tech.ActiveThickness.Thickness:F4}"));
                }
                if (tech?.ActiveConsumableGroup != null)
                {
                    this.AppendComment(sb, "Consumables=" + tech.ActiveConsumableGroup.Name.ToUpperInvariant());
                }
                if (tech?.ActiveQuality != null)
                {
                    this.AppendComment(sb, $"Quality={tech.ActiveQuality.Quality}");
                }
            }
        }

        private void AppendComment(StringBuilder sb, string comment)
        {
            // Parentheses are delimiters for comments in the program text, so any inside the text
            // are turned into spaces. For example, "Tube (A)" becomes "(Tube  A )".
            sb.AppendLine("(" + comment.Replace('(', ' ').Replace(')', ' ') + ")");
        }

        /// <summary>
        /// Emits the pierce sequence shared by both cuts. It sets feed, moves to pierce height,
        /// records the offset #&lt;pdz&gt;, sets voltage, fires the torch, waits for the arc and
        /// then drops to cut height.
        /// </summary>
        private void AppendPierce(string comment, StringBuilder programSb)
        {
            this.AppendComment(programSb, comment);
            programSb.AppendLine($"G94 G90 F{HAL_CUT_FEED_STR}");
            programSb.AppendLine($"G15 Q1 Z{HAL_PIERCE_HEIGHT_STR}");
            double rad = (this.TubeDiameterVm.UserInput.Value * 0.5);
            // #<pdz> is the current Z minus pierce height minus radius. HAL_CUT_HEIGHT_STR adds it
            // back so the cut height is taken relative to the position found at the pierce.
            programSb.AppendLine(FormattableString.Invariant($"#<pdz>= [ #<_z> - {HAL_PIERCE_HEIGHT_STR} - {rad:F3} ]"));
            programSb.AppendLine($"M104 P{HAL_CUT_VOLT_STR}");
            programSb.AppendLine($"{TORCH_ON_STR}");
            programSb.AppendLine($"o<poll_arc> call");
            programSb.AppendLine($"G04 P#<_hal[pierce-delay]>");
            // Feeds down to cut height above the tube surface; the radius term plays the same part
            // as in the rapid height line.
            programSb.AppendLine(FormattableString.Invariant($"G94 G01 Z[ {HAL_CUT_HEIGHT_STR} + {rad:F3}] F{HAL_CUT_FEED_STR}"));
        }

        /// <summary>
        /// Cuts around the tube at the far end of a part. An optional lead-in moves −Y and a full
        /// turn plus overcut is made on B. An optional lead-out moves +Y. The return value is the
        /// final position and cutPosition is the position where the rotation was cut.
        /// </summary>
        private Vector3 AppendEndCut(Vector3 currentPosition, TubePartVm part, StringBuilder programSb, bool doLeadInLeadOut, out Vector3 cutPosition)
        {
            var safePosition = new Vector3(currentPosition);
            
            var tubeRadius = (this.TubeDiameterVm.UserInput.Value * 0.5);

            this.AppendPierce("Start Cut", programSb);

            const string THC_ON_STR = "M130 (THC On)";
            const string THC_OFF_STR = "M131 (THC Off)";
            const string TORCH_OFF_STR = "M105 (Torch Off)";
            string TORCH_OFF_BLOCK_STR = "M105 P1 (Torch Off)";

            // The lead-in move is skipped when lead-ins are off or the lead-in length tests equal
            // to zero.
            if (doLeadInLeadOut && !this.LeadInLengthVm.UserInput.Value.IsEqual(0, CUT_EQUALITY_SCALED_VARIANCE))
            {
                safePosition -= new Vector3(0, this.LeadInLengthVm.UserInput.Value, 0);
                programSb.AppendLine(FormattableString.Invariant($"G94 G90 G01 Y{safePosition.Y:F3} F{HAL_CUT_FEED_STR}"));
            }

            // Recorded after the lead-in and before the lead-out, so callers can take the actual
            // cut line as their reference.
            cutPosition = new Vector3(safePosition);

            // Converts overcut arc length to degrees on the tube radius: an overcut of 0.25 on
            // radius 1 gives 180/π × 0.25 ≈ 14.324°.
            var ocAngle = tubeRadius > 0
                ? Math.Abs(180.0 / Math.PI * this.OvercutLengthVm.UserInput.Value / tubeRadius)
                : 0.0;
            // Surface distance travelled in one turn plus overcut; its reciprocal times the cut
            // feed gives the inverse-time rate that G93 needs. For diameter 2 and overcut 0.25,
            // 6.5332 gives 0.153064.
            var feedPerBRevolution = this.OvercutLengthVm.UserInput.Value + Math.PI * this.TubeDiameterVm.UserInput.Value;
            var feedPerBDegree = feedPerBRevolution > 0
                ? 1.0 / feedPerBRevolution
                : 0.0;
            
            programSb.AppendLine($"{THC_ON_STR}");
            // G93 G91 makes F an inverse-time rate and B incremental, so each move after this one
            // sets G94 G90 again before relying on absolute units-per-minute feed.
            programSb.AppendLine(FormattableString.Invariant($"G93 G91 G01 B[360.0 + {ocAngle:F3}] F[{HAL_CUT_FEED_STR} * {feedPerBDegree:F6}]"));
            programSb.AppendLine($"{THC_OFF_STR}");

            // With a lead-out the torch is switched off and the tube moves on in +Y. In every
            // other case the P1 form of the torch-off word is written instead.
            if (doLeadInLeadOut)
            {
                if (!this.LeadOutLengthVm.UserInput.Value.IsEqual(0, CUT_EQUALITY_SCALED_VARIANCE))
                {
                    programSb.AppendLine($"{TORCH_OFF_STR}");
                    safePosition += new Vector3(0, this.LeadOutLengthVm.UserInput.Value, 0);
                    programSb.AppendLine(FormattableString.Invariant($"G94 G90 G01 Y{safePosition.Y:F3} F{HAL_CUT_FEED_STR}"));
                }
                else
                {
                    programSb.AppendLine($"{TORCH_OFF_BLOCK_STR}");    
                }
            }
            else
            {
                programSb.AppendLine($"{TORCH_OFF_BLOCK_STR}");
            }

            return safePosition;
        }
        
        /// <summary>
        /// Mirrors AppendEndCut for the near end of the part: the lead-in goes +Y, B turns in the
        /// negative direction and the lead-out goes −Y.
        /// </summary>
        private Vector3 AppendChuckCut(Vector3 currentPosition, TubePartVm part, StringBuilder programSb, bool doLeadInLeadOut, out Vector3 cutPosition)
        {
            var safePosition = new Vector3(currentPosition);
            
            var tubeRadius = (this.TubeDiameterVm.UserInput.Value * 0.5);

            this.AppendPierce("End Cut", programSb);

            const string THC_ON_STR = "M130 (THC On)";
            const string THC_OFF_STR = "M131 (THC Off)";
            const string TORCH_OFF_STR = "M105 (Torch Off)";
            string TORCH_OFF_BLOCK_STR = "M105 P1 (Torch Off)";

            // Here the lead-in runs toward +Y, because the caller has already moved back past the
            // cut line by the lead-in length.
            if (doLeadInLeadOut && !this.LeadInLengthVm.UserInput.Value.IsEqual(0, CUT_EQUALITY_SCALED_VARIANCE))
            {
                safePosition += new Vector3(0, this.LeadInLengthVm.UserInput.Value, 0);
                programSb.AppendLine(FormattableString.Invariant($"G94 G90 G01 Y{safePosition.Y:F3} F{HAL_CUT_FEED_STR}"));
            }
            
            cutPosition = new Vector3(safePosition);

            var ocAngle = tubeRadius > 0
                ? Math.Abs(180.0 / Math.PI * this.OvercutLengthVm.UserInput.Value / tubeRadius)
                : 0.0;
            var feedPerBRevolution = this.OvercutLengthVm.UserInput.Value + Math.PI * this.TubeDiameterVm.UserInput.Value;
            var feedPerBDegree = feedPerBRevolution > 0
                ? 1.0 / feedPerBRevolution
                : 0.0;
            
            programSb.AppendLine($"{THC_ON_STR}");
            // Same angle and inverse-time feed as the end cut, with the B sign reversed.
            programSb.AppendLine(FormattableString.Invariant($"G93 G91 G01 B-[360.0 + {ocAngle:F3}] F[{HAL_CUT_FEED_STR} * {feedPerBDegree:F6}]"));
            programSb.AppendLine($"{THC_OFF_STR}");

            if (doLeadInLeadOut)
            {
                // The lead-out runs in −Y, away from the cut just made.
                if (!this.LeadOutLengthVm.UserInput.Value.IsEqual(0, CUT_EQUALITY_SCALED_VARIANCE))
                {
                    programSb.AppendLine($"{TORCH_OFF_STR}"); 
                    safePosition -= new Vector3(0, this.LeadOutLengthVm.UserInput.Value, 0);
                    programSb.AppendLine(FormattableString.Invariant($"G94 G90 G01 Y{safePosition.Y:F3} F{HAL_CUT_FEED_STR}"));
                }
                else
                {
                    programSb.AppendLine($"{TORCH_OFF_BLOCK_STR}");
                }
            }
            else
            {
                programSb.AppendLine($"{TORCH_OFF_BLOCK_STR}");
            }

            return safePosition;
        }
        
        /// <summary>
        /// Emits one copy of a part: an end cut where needed, then a move back by the part length
        /// and a chuck cut. It returns the position after the chuck cut.
        /// </summary>
        private Vector3 AppendPartCuts(Vector3 currentPosition, TubePartVm part, StringBuilder programSb, bool isFirst, bool isLast)
        {
            var safePosition = new Vector3(currentPosition);
            var tubeRadius = (this.TubeDiameterVm.UserInput.Value * 0.5);
            var rapidSafeHeightPrg = FormattableString.Invariant($"G94 G90 G00 Z[{HAL_RAPID_HEIGHT_STR} + {tubeRadius:F3}]");
            var partSpacingIsZero = this.PartSpacingVm.UserInput.Value.IsEqual(0, CUT_EQUALITY_SCALED_VARIANCE);

            // With zero spacing the previous copy's chuck cut is the only cut at this boundary, so
            // the end cut is written only for the first copy or when spacing is nonzero.
            if (isFirst || !partSpacingIsZero)
            {
                // The return value is discarded and the out argument overwrites safePosition with
                // the cut line, so the part length is measured from the cut and not from the
                // lead-out end.
                this.AppendEndCut(safePosition, part, programSb, true, out safePosition);
            }

            // A zero-length part gets only the optional end cut and a retract, with no chuck cut.
            if (part.PartLengthVm.UserInput.Value.IsEqual(0, CUT_EQUALITY_SCALED_VARIANCE))
            {
                // Skip cuts if part length is zero
                programSb.AppendLine(rapidSafeHeightPrg);
                return safePosition;
            }

            // Set position to the beginning of the chuck cut. Do lead-ins in-line with the cut at the end of the part.
            Solsarel.Tech.Plasma.PlasmaTechSelectionState tech = this.PlasmaTechSelectionVm.SelectedPlasmaTechRepository?.TechSelectionController?.TechSelection;
            // Kerf stays 0 without an active cut setting, so the length then has no kerf
            // allowance.
            double kerf = 0;
            if (tech?.ActiveCutSetting != null)
            {
                kerf = tech.ActiveCutSetting.Kerf;
            }
            // Moves back by length plus correction plus kerf: length 10, correction 0.05 and kerf
            // 0.06 place the chuck cut 10.11 behind the end cut.
            safePosition -= new Vector3(0, part.PartLengthCorrectionVm.UserInput.Value + part.PartLengthVm.UserInput.Value + kerf, 0);

            // To do lead-ins in-line plunge at the end of the chuck cut, otherwise start up high and plunge in place
            var doTrailingLeadIn = isLast || this.PartSpacingVm.UserInput.Value > 0 && (this.LeadInLengthVm.UserInput.Value > 0 || this.LeadOutLengthVm.UserInput.Value > 0);
            // && binds tighter than ||, so the last copy always gets a trailing lead-in. Other
            // copies get one only when spacing is positive and a lead-in or lead-out length is
            // positive.
            if (doTrailingLeadIn)
            {
                safePosition -= new Vector3(0, this.LeadInLengthVm.UserInput.Value, 0);
            }

            programSb.AppendLine(rapidSafeHeightPrg);
            // The Y reposition is made at rapid height and wrapped in the same M150/M151 P7 Q1
            // pair used for the spacing move.
            programSb.AppendLine($"M150 P7 Q1");
            programSb.AppendLine(FormattableString.Invariant($"Y{safePosition.Y:F3}"));
            programSb.AppendLine($"M151 P7 Q1");

            Vector3 endCutStart = new Vector3();
            // The lead-in choice here matches the extra offset applied above, so the +Y lead-in
            // ends exactly on the chuck cut line.
            safePosition = this.AppendChuckCut(safePosition, part, programSb, doTrailingLeadIn, out endCutStart);
            programSb.AppendLine(rapidSafeHeightPrg);
            
            return safePosition;
        }
        
        /// <summary>
        /// Adds the injected menu entries to the workspace main menu; RemoveMenuEntries takes away
        /// the same collection.
        /// </summary>
        public void AppendMenuEntries(WorkspaceMenuScope menuScope)
        {
            if (this.tubeCutMenuEntries_ != null)
            {
                menuScope.MainMenu.AppendMenuEntries(this.tubeCutMenuEntries_);
            }
        }

        public void RemoveMenuEntries(WorkspaceMenuScope menuScope)
        {
            if (this.tubeCutMenuEntries_ != null)
            {
                menuScope.MainMenu.RemoveMenuEntries(this.tubeCutMenuEntries_);
            }
        }
    }
}
