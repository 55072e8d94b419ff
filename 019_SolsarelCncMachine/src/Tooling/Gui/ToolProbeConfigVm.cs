/*
 * Edits a tool-length-probe configuration made of the probe position, high and low probing feeds,
 * a retry dwell time in seconds, and a shift direction. It also holds a calibration tool length
 * that is not part of the model. The model is replaced rather than mutated. Each watcher swaps in
 * a copy that differs in one field, and it skips the swap when the editor already matches the
 * model, within tolerance for the numbers. AssignModel and UpdateVmsWithModel push a model back
 * into the editors. Of the two commands, one copies the machine's X and Y into the probe position,
 * and the other writes a calibration G-code program and hands it to the NC file handler.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Tooling.Gui
{
	public class ToolProbeConfigVm : EditableVmBase<ToolProbeConfig>
	{
		private readonly IPositionProvider positionProvider_;
		private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;

		public UnitizedPositionVm PositionVm { get; private set; }

		public TitledDoubleTextBoxVm HighFeedVm { get; private set; }

		public TitledDoubleTextBoxVm LowFeedVm { get; private set; }

		public TitledDoubleTextBoxVm RetryDwellTimeSecondsVm { get; private set; }

		public TitledValueVm<ToolProbeShiftDirection> ShiftDirectionVm { get; private set; }

		public TitledDoubleTextBoxVm KnownToolLengthVm { get; private set; }

		public string MeasureXyTitle
		{
			get
			{
				return Translator.Translate("Measure ") + "XY";
			}
		}

		public ReactiveCommand<Unit, Unit> MeasureProbeXy { get; private set; }

		public string CalibrateHeader
		{
			get
			{
				return Translator.Translate("Calibrate Tool Probe");
			}
		}

		public string CalibrateTitle
		{
			get
			{
				return Translator.Translate("Generate Calibration Program");
			}
		}

		public ReactiveCommand<Unit, Unit> GenerateCalibrateProbeZPosition { get; private set; }

		public ToolProbeConfigVm(EditingVmCommonServices services, IPositionProvider positionProvider, ICommandHandler<CreateNcFileCommand> fileHandler)
			: base(services)
		{
			positionProvider_ = positionProvider ?? throw new ArgumentNullException(nameof(positionProvider));
			fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));

			Title = Translator.Translate("Tool Length Probe");

			// This must come before CreateViewModels, which takes each editor's title from this
			// default model.
			Model = ToolProbeConfig.GetDefaultConfig(Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear), Services.UnitDetailProvider.GetUnitByAbbreviation("deg"));

			CreateViewModels();

			this.WhenActivated(disposables =>
			{
				// Editors are refreshed from the model before the watchers below subscribe, so the
				// values they first see already match it.
				UpdateVmsWithModel(Model);

				MeasureProbeXy = ReactiveCommand.Create(() => MeasureXyValues(), Observable.Return(true));
				// Enabled only while the file handler's EnabledObs reports true, observed on the
				// dispatcher.
				GenerateCalibrateProbeZPosition = ReactiveCommand.Create(() => GenerateCalibrateContent(), fileHandler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

				PositionVm.Activator.Activate();
				this.WatchVmValue(SchedulerProvider, x => x.PositionVm.Model, position =>
				{
					if(position == null)
						return;

					// Skips when the coordinates pass LinearValueEquals and the linear unit is the
					// same. A change of unit alone, with equal numbers, still rebuilds the model.
					if (position.Position.LinearValueEquals(Model.Position.Value.Position) && position.LinearUnits == Model.Position.Value.LinearUnits)
						return;

					Model = new ToolProbeConfig(position, Model.HighFeed.Value, Model.LowFeed.Value, Model.RetryDwellTimeSeconds.Value, Model.ShiftDirection.Value);
				}, disposables);

				this.WatchVmValue(SchedulerProvider, x => x.HighFeedVm.UserInput.Value, highfeed =>
				{
					// A feed within HighFeedVm.ScaledVariance of the current one counts as
					// unchanged; the low feed and the dwell watchers below use the same rule with
					// their own tolerances.
					if (highfeed.IsEqual(Model.HighFeed.Value, HighFeedVm.ScaledVariance))
						return;

					Model = new ToolProbeConfig(Model.Position.Value, highfeed, Model.LowFeed.Value, Model.RetryDwellTimeSeconds.Value, Model.ShiftDirection.Value);
				}, disposables);

				this.WatchVmValue(SchedulerProvider, x => x.LowFeedVm.UserInput.Value, lowfeed =>
				{
					if (lowfeed.IsEqual(Model.LowFeed.Value, LowFeedVm.ScaledVariance))
						return;

					Model = new ToolProbeConfig(Model.Position.Value, Model.HighFeed.Value, lowfeed, Model.RetryDwellTimeSeconds.Value, Model.ShiftDirection.Value);
				}, disposables);

				this.WatchVmValue(SchedulerProvider, x => x.RetryDwellTimeSecondsVm.UserInput.Value, timeout =>
				{
					if (timeout.IsEqual(Model.RetryDwellTimeSeconds.Value, RetryDwellTimeSecondsVm.ScaledVariance))
						return;

					Model = new ToolProbeConfig(Model.Position.Value, Model.HighFeed.Value, Model.LowFeed.Value, timeout, Model.ShiftDirection.Value);
				}, disposables);

				this.WatchVmValue(SchedulerProvider, x => x.ShiftDirectionVm.Value, direction =>
				{
					// Exact comparison, as the direction is an enum value with no tolerance.
					if (direction == Model.ShiftDirection.Value)
						return;

					Model = new ToolProbeConfig(Model.Position.Value, Model.HighFeed.Value, Model.LowFeed.Value, Model.RetryDwellTimeSeconds.Value, direction);
				}, disposables);
			});
		}

		public override void AssignModel(ToolProbeConfig model)
		{
			// A null model is ignored, and the editors and the current Model stay as they were.
			if (model == null)
				return;

			// The position editor is filled before base.AssignModel replaces Model, and the
			// remaining editors are filled afterwards from the same model.
			PositionVm.AssignModel(model.Position.Value);

			base.AssignModel(model);
			UpdateVmsWithModel(model);
		}

		private void UpdateVmsWithModel(ToolProbeConfig model)
		{
			if (model != null)
			{
				// The feeds and the calibration length follow the probe position's linear unit.
				// For mm they display as mm/min and mm, using that unit's base format and
				// precision.
				var positionUnitDetail = model.Position.Value.LinearUnits;
				var positionUnitFormat = Services.UnitDetailProvider.GetValueFormat(positionUnitDetail);

				HighFeedVm.SetValue(model.HighFeed.Value);
				LowFeedVm.SetValue(model.LowFeed.Value);
				RetryDwellTimeSecondsVm.SetValue(model.RetryDwellTimeSeconds.Value);
				ShiftDirectionVm.Value = model.ShiftDirection.Value;

				HighFeedVm.SetDisplayUnits(positionUnitDetail.Abbreviation + "/min");
				HighFeedVm.SetValueFormat(positionUnitFormat.BaseFormatString, positionUnitFormat.BasePrecision);

				LowFeedVm.SetDisplayUnits(positionUnitDetail.Abbreviation + "/min");
				LowFeedVm.SetValueFormat(positionUnitFormat.BaseFormatString, positionUnitFormat.BasePrecision);

				KnownToolLengthVm.SetDisplayUnits(positionUnitDetail.Abbreviation);
				KnownToolLengthVm.SetValueFormat(positionUnitFormat.BaseFormatString, positionUnitFormat.BasePrecision);
			}
		}

		private void CreateViewModels()
		{
			PositionVm = new UnitizedPositionVm(Services)
			{
				Title = Translator.Translate(Model.Position.Title),
			};

			// The dwell time is always shown in seconds with the fine format, so unlike the feeds
			// its unit is set once here and not in UpdateVmsWithModel.
			var secondUnitDetail = Services.UnitDetailProvider.GetUnitByAbbreviation("s");
			var secondUnitFormat = Services.UnitDetailProvider.GetValueFormat(secondUnitDetail);

			// These boxes accept any double, so no range limit applies to feeds, dwell or
			// calibration length.
			HighFeedVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.HighFeed.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
			LowFeedVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.LowFeed.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
			RetryDwellTimeSecondsVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.RetryDwellTimeSeconds.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
			RetryDwellTimeSecondsVm.SetDisplayUnits(secondUnitDetail.Abbreviation);
			RetryDwellTimeSecondsVm.SetValueFormat(secondUnitFormat.FineFormatString, secondUnitFormat.FinePrecision);

			ShiftDirectionVm = new TitledValueVm<ToolProbeShiftDirection>()
			{
				Title = Translator.Translate(Model.ShiftDirection.Title),
			};

			// Only GenerateCalibrateContent reads this value; ToolProbeConfig never holds it.
			KnownToolLengthVm = new TitledDoubleTextBoxVm(Translator.Translate("Calibration Tool Length"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
		}

		private void MeasureXyValues()
		{
			var defaultLinearUnits = Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear);

			var conversion = positionProvider_.MachineLinearUnit.GetConversionTo(defaultLinearUnits);

			var position = positionProvider_.AbsolutePosition.MachinePosition;
			// X and Y come from the machine position, scaled into the user unit. Z keeps the
			// existing probe Z, converted from the model's unit into the user unit. With no model
			// or no unit the factor falls back to 0, so Z becomes 0. A factor of 0.5 on an old Z
			// of 20 gives 10.
			var scaledPosition = new Position(conversion * position.X, conversion * position.Y, (Model?.Position.Value.LinearUnits?.GetConversionTo(defaultLinearUnits) ?? 0) * (Model?.Position.Value.Position.Z ?? 0), 0, 0, 0, 0, 0, 0);

			// The other fields are carried over. With no model the feeds become 0, the dwell 0.25
			// s and the direction None. AssignModel then refreshes every editor.
			AssignModel(new ToolProbeConfig(new UnitizedPosition(defaultLinearUnits, Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Angular), scaledPosition), Model?.HighFeed.Value ?? 0, Model?.LowFeed.Value ?? 0, Model?.RetryDwellTimeSeconds.Value ?? 0.25, Model?.ShiftDirection.Value ?? ToolProbeShiftDirection.None));
		}

		private void GenerateCalibrateContent()
		{
			//Calibrate Probe Template

			var calibrateProgram = new StringBuilder();

			// The program uses the probe position's unit, or the user's linear unit when there is
			// no model.
			var units = Model?.Position.Value.LinearUnits ?? Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear);

			calibrateProgram.AppendLine("(Calibrate Tool Probe Z Position)");
			// The known length goes in as the box's display text, both in this comment line and in
			// the subroutine call.
			calibrateProgram.AppendLine("(Known Tool Length: " + KnownToolLengthVm.UserInput.DisplayValue + " " + units.Abbreviation + ")");
			// A modal preamble: XY plane, canned cycles off, absolute positioning, cutter
			// compensation off, feed per minute.
			calibrateProgram.AppendLine("G17 G80 G90 G40 G94");

			// The blending tolerance is 0.0254 for mm and 0.001 otherwise. Formatting to three
			// decimals turns the mm value into P0.025.
			var pathPrecision = units.Abbreviation == "mm" ? 0.0254 : 0.001;
			calibrateProgram.AppendLine("G64 P" + pathPrecision.ToString("F3"));

			calibrateProgram.AppendLine(string.Empty);

			// Any abbreviation other than exactly "mm" selects G20, inch mode.
			if (units.Abbreviation == "mm")
				calibrateProgram.AppendLine("G21 (Units: " + units.Abbreviation + ")");
			else
				calibrateProgram.AppendLine("G20 (Units: " + units.Abbreviation + ")");

			calibrateProgram.AppendLine(string.Empty);

			// Calls the calibrate_tool_probe subroutine with the known tool length as its first
			// argument; M2 then ends the program.
			calibrateProgram.AppendLine("o<calibrate_tool_probe> call [" + KnownToolLengthVm.UserInput.DisplayValue + "]");
			calibrateProgram.AppendLine("M2");

			fileHandler_.Execute(new CreateNcFileCommand(calibrateProgram.ToString()));
		}
	}
}
