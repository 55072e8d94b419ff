/*
 * Collects the dimensions of a structural angle, a starting orientation, a final rotary offset and
 * a probe diameter, and turns them into a single-use G-code program built around a `G15.3` probing
 * cycle. The constructor builds the input fields and tags them as inches. Activation then converts
 * them to the user's linear unit through `AssignLinearUnits`, creates `GenerateProgram` gated by
 * the file handler's enabled state and `InputsAreValid`, and locks keys for as long as the view
 * stays active. Running the command re-validates the inputs, writes header comments, modal setup,
 * the unit code, the probing cycle and `M2`, then shows the text and hands it to the file handler.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp.Gui;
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

namespace Solsarel.Cnc.Cam.Wizards
{
	/// <summary>
	/// A mapping of an index with the description of the position.
	/// <see cref="ProbeStructuralAngleWizardVm"/>
	/// </summary>
	public class AngleStartingOrientation
	{
		/// <summary>
		/// The index that is sent to the gcode.
		/// </summary>
		public int Index { get; set; }

		/// <summary>
		/// The description for this starting orientation.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Constructs the object.
		/// </summary>
		/// <param name="index"><see cref="Index"/></param>
		/// <param name="description"><see cref="Description"/></param>
		public AngleStartingOrientation(int index, string description)
		{
			Index = index;
			Description = description;
		}
	}

	/// <summary>
	/// A viewmodel for the wizard interface that generates a program for probing a structural angle.
	/// </summary>
	public class ProbeStructuralAngleWizardVm : VmBase, IGeneratedProgramWizardVm
	{
		private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
		private readonly IUnitDetailProvider units_;
		private readonly MachineAxisConfig rotaryAxisConfig_;
		private readonly ICommandHandler<global::Solsarel.Core.Gui.LockKeysCommand> keyLocker_;
		private UnitDetail activeLinearUnit_;
		/// <summary>
		/// Static, so every instance shares these two entries. Index is emitted as the `Q` word of
		/// `G15.3`, and the first entry is the default selection.
		/// </summary>
		private static List<AngleStartingOrientation> startingOrientations_ = new()
		{
			new(1, "L forms top left of imaginary tube"),
			new(2, "L forms top right of imaginary tube"),
		};

		public const string DescriptionText =
			"Enter the angle parameters and press generate.\r\n" +
			"Switch to the generated program in a machine operation workspace.\r\n" +
			"Rotate the angle until the orientation matches the selected starting orientation.\r\n" +
			"Jog the probe above the center of the angle. Press Run.";

		public string ImagePath { get => imagePath_; set => this.RaiseAndSetIfChanged(ref imagePath_, value); }
		private string imagePath_ = "Images/probe_ang_wiz.png";

		public string Description { get => description_; set => this.RaiseAndSetIfChanged(ref description_, value); }
		private string description_ = DescriptionText;

		public string GenerateTitle => Translator.Translate("Generate");

		public string GeneratedNgcTitle => Translator.Translate("Generated Program");

		public string DebugProgramText
		{
			get => debugProgramText_;
			private set => this.RaiseAndSetIfChanged(ref debugProgramText_, value);
		}
		/// <summary>
		/// Stays empty until the first generation; afterwards it holds the text of the most
		/// recently generated program.
		/// </summary>
		private string debugProgramText_ = string.Empty;

		public List<AngleStartingOrientation> StartingOrientations => startingOrientations_;
		public TitledValueVm<AngleStartingOrientation> StartingOrientationVm { get; }
		public TitledDoubleTextBoxVm AngleWidthVm { get; }
		public TitledDoubleTextBoxVm AngleHeightVm { get; }
		public TitledDoubleTextBoxVm CornerRadiusVm { get; }
		public TitledDoubleTextBoxVm FinalRotaryOffsetVm { get; }
		public TitledDoubleTextBoxVm ProbeMaxDiameterVm { get; }

		/// <summary>
		/// Null until the view is activated, because the command is only created inside
		/// `WhenActivated` and is disposed with that activation.
		/// </summary>
		public ReactiveCommand<Unit, Unit> GenerateProgram { get; private set; }

		public ProbeStructuralAngleWizardVm(
			ISchedulerProvider schedulerProvider,
			ITranslationProvider translator,
			IUnitDetailProvider units,
			ICommandHandler<CreateNcFileCommand> fileHandler,
			MachineAxisConfig rotaryAxisConfig,
			ICommandHandler<global::Solsarel.Core.Gui.LockKeysCommand> keyLocker)
			: base(schedulerProvider, translator)
		{
			fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));
			units_ = units ?? throw new ArgumentNullException(nameof(units));
			rotaryAxisConfig_ = rotaryAxisConfig ?? throw new ArgumentNullException(nameof(rotaryAxisConfig));
			keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
			Title = Translator.Translate("Probe Structural Angle");
			UnitDetail degrees = units_.GetUserUnit(UnitDetailType.Angle);
			// This format is used only for the rotary offset field, which keeps the user's angle
			// unit and is never converted by `AssignLinearUnits`.
			ValueFormat degreeFormat = ((IValueFormatProvider<UnitDetail>)units_).GetValueFormat(degrees);

			StartingOrientationVm = new TitledValueVm<AngleStartingOrientation>()
			{
				Title = Translator.Translate("Starting Orientation"),
				Value = StartingOrientations.First(),
			};

			// The 0.000001 minimum keeps width, height and probe diameter strictly positive.
			// Corner radius may be 0, and the rotary offset is unbounded in both directions.
			AngleWidthVm = new TitledDoubleTextBoxVm(
				Translator.Translate("Angle Width"),
				SchedulerProvider,
				Translator,
				0.000001, double.MaxValue);

			AngleHeightVm = new TitledDoubleTextBoxVm(
				Translator.Translate("Angle Height"),
				SchedulerProvider,
				Translator,
				0.000001, double.MaxValue);

			CornerRadiusVm = new TitledDoubleTextBoxVm(
				Translator.Translate("Corner Radius"),
				SchedulerProvider,
				Translator,
				0, double.MaxValue);

			FinalRotaryOffsetVm = new TitledDoubleTextBoxVm(
				Translator.Translate("Rotary Angle Offset"),
				SchedulerProvider,
				Translator,
				double.MinValue, double.MaxValue);
			FinalRotaryOffsetVm.SetDisplayUnits(degrees.Abbreviation);
			FinalRotaryOffsetVm.SetValueFormat(degreeFormat.BaseFormatString, degreeFormat.BasePrecision);

			ProbeMaxDiameterVm = new TitledDoubleTextBoxVm(
				Translator.Translate("Probe Max Diameter"),
				SchedulerProvider,
				Translator,
				0.000001, double.MaxValue);
			// Set before the first `AssignLinearUnits` call, so this 1.0 is treated as inches. On
			// activation it is scaled by the inch-to-user-unit conversion; with a factor of 25.4
			// it would become 25.4.
			ProbeMaxDiameterVm.SetValue(1.0);

			// assigning from the default also handles defaulting to inches if the translator is set there first
			AssignLinearUnits(units_.GetUnitByAbbreviation("in"));

			this.WhenActivated(disposables =>
			{
				// let this also register changes of the user config state
				AssignLinearUnits(units_.GetUserUnit(UnitDetailType.Linear));

				// `CombineLatest` emits only after every source has produced a value. From then
				// on, any change re-evaluates whether the command may run, and the result is
				// delivered on the dispatcher.
				var canGenerateObs = fileHandler_.EnabledObs.CombineLatest(
					AngleWidthVm.UserInput.WhenAnyValue(x => x.Value),
					AngleHeightVm.UserInput.WhenAnyValue(x => x.Value),
					CornerRadiusVm.UserInput.WhenAnyValue(x => x.Value),
					ProbeMaxDiameterVm.UserInput.WhenAnyValue(x => x.Value),
					(enabled, width, height, radius, probeDiameter) =>
					{
						return enabled && InputsAreValid(width, height, radius, probeDiameter);
					})
					.ObserveOn(SchedulerProvider.Dispatcher);

				GenerateProgram = ReactiveCommand.Create(
					new Action(() =>
					{
						GenerateProgramContent();
					}),
					canGenerateObs).DisposeWith(disposables);

				// Tying the locker to the activation disposables limits the key lock to the
				// activation's lifetime.
				new DisposableKeyLocker(keyLocker_).DisposeWith(disposables)
					.Lock();
			});
		}

		/// <summary>
		/// Does nothing when the unit is unchanged. On the first call `activeLinearUnit_` is null,
		/// so the factor is 1.0 and values are only relabelled. Each value is read before its
		/// display unit and format are changed, then written back multiplied by the factor.
		/// </summary>
		private void AssignLinearUnits(UnitDetail newUnit)
		{
			if (activeLinearUnit_ != newUnit)
			{
				ValueFormat newFormat = ((IValueFormatProvider<UnitDetail>)units_).GetValueFormat(newUnit);

				// perform any conversions before assigning the new unit details, the abbreviation is required for the other affected parts
				double mul = activeLinearUnit_?.GetConversionTo(newUnit) ?? 1.0;

				double width = AngleWidthVm.UserInput.Value;
				AngleWidthVm.SetDisplayUnits(newUnit.Abbreviation);
				AngleWidthVm.SetValueFormat(newFormat.BaseFormatString, newFormat.BasePrecision);
				AngleWidthVm.SetValue(width * mul);

				double height = AngleHeightVm.UserInput.Value;
				AngleHeightVm.SetDisplayUnits(newUnit.Abbreviation);
				AngleHeightVm.SetValueFormat(newFormat.BaseFormatString, newFormat.BasePrecision);
				AngleHeightVm.SetValue(height * mul);

				double cornerRadius = CornerRadiusVm.UserInput.Value;
				CornerRadiusVm.SetDisplayUnits(newUnit.Abbreviation);
				CornerRadiusVm.SetValueFormat(newFormat.BaseFormatString, newFormat.BasePrecision);
				CornerRadiusVm.SetValue(cornerRadius * mul);

				double probeMaxDiam = ProbeMaxDiameterVm.UserInput.Value;
				ProbeMaxDiameterVm.SetDisplayUnits(newUnit.Abbreviation);
				ProbeMaxDiameterVm.SetValueFormat(newFormat.BaseFormatString, newFormat.BasePrecision);
				ProbeMaxDiameterVm.SetValue(probeMaxDiam * mul);

				// Recorded last so the next call converts from the unit the stored values are now
				// in.
				activeLinearUnit_ = newUnit;
			}
		}

		private void GenerateProgramContent()
		{
			double width = AngleWidthVm.UserInput.Value;
			double height = AngleHeightVm.UserInput.Value;
			double cornerRadius = CornerRadiusVm.UserInput.Value;
			double probeDiameter = ProbeMaxDiameterVm.UserInput.Value;
			// Checked again here because the values are read at execution time and need not match
			// the ones the command's enablement was computed from.
			if (!InputsAreValid(width, height, cornerRadius, probeDiameter))
			{
				return;
			}

			// Axis index 3 maps to 1 and any other index to 2; an inverted axis shifts these to 3
			// and 4. For example, index 3 inverted gives 3 and index 4 not inverted gives 2. The
			// result is emitted as the `P` word.
			int rotaryIndex = rotaryAxisConfig_.Index.Value == 3 ? 1 : 2;
			if (rotaryAxisConfig_.InvertedAxis.Value)
			{
				rotaryIndex = rotaryIndex == 1 ? 3 : 4;
			}

			// Linear values use the active unit's format, while angle values use the user's angle
			// unit, which is looked up afresh on each generation.
			string linearFormat = ((IValueFormatProvider<UnitDetail>)units_).GetValueFormat(activeLinearUnit_).BaseFormatString;
			UnitDetail degreeUnit = units_.GetUserUnit(UnitDetailType.Angle);
			string degreeFormat = ((IValueFormatProvider<UnitDetail>)units_).GetValueFormat(degreeUnit).BaseFormatString;
			StringBuilder sb = new();
			sb.AppendLine("(Probe Structural Angle)");
			WizardHelpers.AppendSingleUseProgramMarker(sb);
			// With no selection the header reads "unknown" and the `Q` word below falls back to 1.
			sb.AppendLine("(Starting Orientation: " + (StartingOrientationVm.Value?.Description ?? "unknown") + ")");
			sb.AppendLine("(Angle Width " + WizardHelpers.GetDoubleAsInvariantString(AngleWidthVm.UserInput.Value, linearFormat) + " " + activeLinearUnit_.Abbreviation + ")");
			sb.AppendLine("(Angle Height " + WizardHelpers.GetDoubleAsInvariantString(AngleHeightVm.UserInput.Value, linearFormat) + " " + activeLinearUnit_.Abbreviation + ")");
			sb.AppendLine("(Corner Radius " + WizardHelpers.GetDoubleAsInvariantString(CornerRadiusVm.UserInput.Value, linearFormat) + " " + activeLinearUnit_.Abbreviation + ")");
			sb.AppendLine("(Final Angular Offset " + WizardHelpers.GetDoubleAsInvariantString(FinalRotaryOffsetVm.UserInput.Value, degreeFormat) + " deg)");
			sb.AppendLine("G17 G80 G90 G40 G54 G94");
			// this perfect blend setting is likely overkill (copied from the edge finder), but that is fine
			double blendTolerance = activeLinearUnit_.Abbreviation == "mm" ? 0.0254 : 0.001;
			// Both tolerances are the same physical length: 0.001 in equals 0.0254 mm. Each is
			// formatted in the active linear unit.
			sb.AppendLine("G64 P" + WizardHelpers.GetDoubleAsInvariantString(blendTolerance, linearFormat));
			sb.AppendLine(string.Empty);

			// Only the exact abbreviation "mm" selects `G21`; every other unit emits `G20`.
			if (activeLinearUnit_.Abbreviation == "mm")
			{
				sb.AppendLine("G21 (Units: " + activeLinearUnit_.Abbreviation + ")");
			}
			else
			{
				sb.AppendLine("G20 (Units: " + activeLinearUnit_.Abbreviation + ")");
			}
			sb.AppendLine(string.Empty);

			// Captures the Z position current at run time in a named parameter, so the following
			// `G00` uses that height.
			sb.AppendLine("#<startz>= #<_z>");

			// disable spindle
			sb.AppendLine("M106 P0");

			// move Z to start height
			sb.AppendLine("G00 Z#<startz>");

			// start the 3D probing cycle
			sb.AppendLine(string.Format(
				"G15.3 X{0} Y{1} R{2} E{3} D{4} P{5} Q{6}",
				WizardHelpers.GetDoubleAsInvariantString(AngleWidthVm.UserInput.Value, linearFormat),
				WizardHelpers.GetDoubleAsInvariantString(AngleHeightVm.UserInput.Value, linearFormat),
				WizardHelpers.GetDoubleAsInvariantString(CornerRadiusVm.UserInput.Value, linearFormat),
				WizardHelpers.GetDoubleAsInvariantString(FinalRotaryOffsetVm.UserInput.Value, degreeFormat),
				WizardHelpers.GetDoubleAsInvariantString(ProbeMaxDiameterVm.UserInput.Value, linearFormat),
				rotaryIndex,
				StartingOrientationVm.Value?.Index ?? 1));

			// end
			sb.AppendLine("M2");

			string gcode = sb.ToString();
			DebugProgramText = gcode;
			// The generated text is passed with a null second argument.
			fileHandler_.Execute(new CreateNcFileCommand(gcode, null));
		}

		/// <summary>
		/// Width, height and probe diameter must be positive, and the corner radius must lie in [0,
		/// half the smaller side). For example, width 2 and height 1.5 allow a radius below 0.75,
		/// so 0.75 itself is rejected.
		/// </summary>
		private static bool InputsAreValid(double width, double height, double cornerRadius, double probeDiameter)
		{
			if (width <= 0.0 || height <= 0.0 || probeDiameter <= 0.0)
			{
				return false;
			}

			if (cornerRadius < 0.0 || cornerRadius >= Math.Min(width, height) * 0.5)
			{
				return false;
			}

			return true;
		}
	}
}
