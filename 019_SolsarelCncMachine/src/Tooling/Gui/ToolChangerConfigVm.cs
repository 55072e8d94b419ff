/*
 * Edits a tool-changer configuration made of a manual change location, a flag for automatically
 * accepting manual tool changes, and an optional tool-probe configuration. The model is replaced
 * rather than mutated. A watcher on each child view model rebuilds the whole ToolChangerConfig
 * with one field swapped. AssignModel works the other way: it converts an incoming model to the
 * user's units and pushes its parts into the children. Each watcher returns early when the child
 * already matches the model, so an assignment does not come back as a fresh edit.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Tooling.Gui
{
	public class ToolChangerConfigVm : EditableVmBase<ToolChangerConfig>
	{
		private readonly IPositionProvider positionProvider_;
		private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;

		public UnitizedPositionVm ManualChangeLocationVm { get; private set; }

		public OptionalEditableVm<ToolProbeConfig> ToolProbeVm { get; private set; }

		public TitledValueVm<bool> AutomaticallyAcceptManualToolChangeVm { get; private set; }

		public string MeasureTitle
		{
			get
			{
				return Translator.Translate("Measure");
			}
		}

		public ReactiveCommand<Unit, Unit> MeasureChangeLocation { get; private set; }

		public ToolChangerConfigVm(EditingVmCommonServices services, IPositionProvider positionProvider, ICommandHandler<CreateNcFileCommand> fileHandler)
			: base(services)
		{
			positionProvider_ = positionProvider ?? throw new ArgumentNullException(nameof(positionProvider));
			fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));

			// A default model has to exist before CreateViewModels, which takes each child's title
			// from it.
			Model = ToolChangerConfig.GetDefaultConfig(Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear), Services.UnitDetailProvider.GetUnitByAbbreviation("deg"));

			CreateViewModels();

			this.WhenActivated(disposables =>
			{
				// Rebuilt on each activation. It copies the machine's current X and Y, scaled from
				// machine units into the user's linear unit, into the change location, and sets Z
				// and the other axes to 0. With a factor of 2 and machine X of 5, the stored X is
				// 10. The flag and the probe config are kept.
				MeasureChangeLocation = ReactiveCommand.Create(() =>
				{
					var userLinearUnit = Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear);
					var conversion = positionProvider_.MachineLinearUnit.GetConversionTo(userLinearUnit);

					var position = positionProvider_.AbsolutePosition.MachinePosition;
					var scaledPosition = new Position(conversion * position.X, conversion * position.Y, 0, 0, 0, 0, 0, 0, 0);

					AssignModel(new ToolChangerConfig(new UnitizedPosition(userLinearUnit, Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Angular), scaledPosition), Model?.AutomaticallyAcceptManualChange.Value ?? false, Model?.ProbeConfig));
				}, Observable.Return(true));

				ManualChangeLocationVm.Activator.Activate();
				this.WatchVmValue(SchedulerProvider, x => x.ManualChangeLocationVm.Model, manualChangeLocation =>
				{
					// A null location is ignored, and so is one equal to the current location.
					if (manualChangeLocation == null || manualChangeLocation.ValueEquals(Model?.ManualChangeLocation.Value, true))
						return;

					Model = new ToolChangerConfig(manualChangeLocation, Model?.AutomaticallyAcceptManualChange.Value ?? false, Model?.ProbeConfig);
				}, disposables);

				this.WatchVmValue(SchedulerProvider, x => x.AutomaticallyAcceptManualToolChangeVm.Value, automaticallyAcceptManualToolChange =>
				{
					// A missing model counts as false, so setting the box to false on a null model
					// makes no change.
					if (automaticallyAcceptManualToolChange == (Model?.AutomaticallyAcceptManualChange.Value ?? false))
						return;

					Model = new ToolChangerConfig(Model?.ManualChangeLocation.Value, automaticallyAcceptManualToolChange, Model?.ProbeConfig);
				}, disposables);

				ToolProbeVm.Activator.Activate();
				this.WatchVmValue(SchedulerProvider, x => x.ToolProbeVm.Model, probe =>
				{
					// Whatever the probe editor reports replaces ProbeConfig, and a null is stored
					// as it is.
					if (probe == Model?.ProbeConfig)
						return;

					Model = new ToolChangerConfig(Model?.ManualChangeLocation.Value, Model?.AutomaticallyAcceptManualChange.Value ?? false, probe);
				}, disposables);
			});
		}

		public override void AssignModel(ToolChangerConfig model)
		{
			// Unlike the probe editor, which ignores a null model, this editor throws.
			if (model == null)
				throw new ArgumentNullException(nameof(model));

			base.AssignModel(model);

			// The children receive the model converted to the user's linear and angular units. The
			// flag is read from the original model because a bool carries no unit.
			var modelInModelUnits = model.GetInNewUnits(Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear), Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Angular));

			ToolProbeVm.AssignModel(modelInModelUnits.ProbeConfig);
			ManualChangeLocationVm.AssignModel(modelInModelUnits.ManualChangeLocation.Value);
			AutomaticallyAcceptManualToolChangeVm.Value = model.AutomaticallyAcceptManualChange.Value;
		}

		private void CreateViewModels()
		{
			ManualChangeLocationVm = new UnitizedPositionVm(Services)
			{
				Title = Translator.Translate(Model.ManualChangeLocation.Title),
			};

			AutomaticallyAcceptManualToolChangeVm = new TitledValueVm<bool>()
			{
				Title = Translator.Translate(Model.AutomaticallyAcceptManualChange.Title),
			};

			// The probe editor is wrapped so that it can be switched on and off under the given
			// caption, and it shares this editor's services, position provider and file handler.
			ToolProbeVm = new OptionalEditableVm<ToolProbeConfig>(SchedulerProvider, Translator, new ToolProbeConfigVm(Services, positionProvider_, fileHandler_), "Enable Tool Length Probe");
		}
	}
}
