/*
 * Backs an editor for one attachment's settings: it keeps an immutable AttachmentParams in Model
 * and mirrors its fields into titled child boxes. The constructor seeds a default Model, builds
 * the boxes from that Model's field titles, and wires two commands that send the current Model to
 * the handler. On activation the boxes are filled from Model, then each editable box is watched;
 * every change rebuilds a new AttachmentParams that differs in just that field. Tool number,
 * Z-axis use, spindle flag and display name are not stored in the params; they are looked up from
 * the controller by the attachment index.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Numeric;
using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Attachments.Gui
{
	/// <summary>
	/// Edits an AttachmentParams by replacing Model with new instances rather than mutating it, so
	/// every box change goes through Rebuild.
	/// </summary>
	public class AttachmentConfigVm : EditableVmBase<AttachmentParams>
	{

		/// <summary>
		/// Shown from the model but not watched; edits here never reach Model.
		/// </summary>
		public TitledIntTextBoxVm IndexVm { get; private set; }
		/// <summary>
		/// Filled from controller_.GetToolIndex for the model's index; not watched and not part of
		/// AttachmentParams.
		/// </summary>
		public TitledIntTextBoxVm ToolIndexVm { get; private set; }
		public TitledValueVm<bool> UsesZAxisVm { get; private set; }
		/// <summary>
		/// Read-only style text from controller_.GetDisplayName, refreshed whenever the name
		/// override changes.
		/// </summary>
		public TitledValueVm<string> DescriptionVm { get; private set; }
		public TitledValueVm<string> NameOverrideVm { get; private set; }
		public UnitizedPositionVm OffsetVm { get; private set; }
		public TitledDoubleTextBoxVm OnDwellVm { get; private set; }
		public TitledDoubleTextBoxVm OffDwellVm { get; private set; }
		public TitledDoubleTextBoxVm RapidHeightVm { get; private set; }
		public TitledDoubleTextBoxVm OperationalHeightVm { get; private set; }
		public TitledDoubleTextBoxVm FeedRateVm { get; private set; }
		public TitledDoubleTextBoxVm PlungeFeedRateVm { get; private set; }
		public TitledValueVm<bool> IsSpindleVm { get; private set; }
		public TitledDoubleTextBoxVm TimeoutSecondsVm { get; private set; }
		
		public string AssignSettingsTitle { get; }
		public string MeasureTitle { get; }
		public ReactiveCommand<Unit, Unit> AssignSettings { get; }
		public ReactiveCommand<Unit, Unit> MeasureOffset { get; }
		
		/// <summary>
		/// Receives MachineAttachmentSettingCommand from both commands; its EnabledObs also gates
		/// whether either command can run.
		/// </summary>
		private readonly ICommandHandler<MachineAttachmentSettingCommand> handler_;
		/// <summary>
		/// Source of values derived from the attachment index (tool number, Z use, spindle flag)
		/// and of the display name.
		/// </summary>
		private readonly AttachmentController controller_;
		
		public AttachmentConfigVm(
			EditingVmCommonServices services,
			ICommandHandler<MachineAttachmentSettingCommand> handler,
			AttachmentController controller)
			: base(services)
		{
			
			if (handler == null)
			{
				throw new ArgumentNullException(nameof(handler));
			}
			if (controller == null)
			{
				throw new ArgumentNullException(nameof(controller));
			}
			
			handler_ = handler;
			controller_ = controller;
			
			AssignSettingsTitle = Translator.Translate("Save Attachment Settings");
			MeasureTitle = Translator.Translate("Measure");
			
			// Model must be non-null before CreateViewModels, which reads each field's Title from
			// it; the default uses the user's dimensional unit and the unit with abbreviation
			// "deg".
			Model =
				AttachmentParams.GetDefaultConfig(
					Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Dimensional),
					Services.UnitDetailProvider.GetUnitByAbbreviation("deg"));
			
			CreateViewModels();
			
			// Both commands send the whole current Model; they differ only in the boolean passed
			// to the command. The can-execute stream is moved to the dispatcher scheduler so that
			// enabled-state changes are raised there.
			AssignSettings = ReactiveCommand
				.Create(
					() =>
					{
						handler_.Execute(new MachineAttachmentSettingCommand(Model, false));
					},
					handler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));
			
			MeasureOffset = ReactiveCommand
				.Create(
					() =>
					{
						handler.Execute(new MachineAttachmentSettingCommand(Model, true));
					},
					handler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

			// Runs on each activation; the watchers are added to disposables, so they stop on
			// deactivation and are created again on the next activation.
			this.WhenActivated(disposables =>
			{
				//activate
				UpdateVmsWithModel(Model);
				// The offset editor is a nested view model and is activated here by hand, after it
				// has been given the current offset.
				OffsetVm.Activator.Activate();
				
				this.WatchVmValue(
					SchedulerProvider,
					x => x.NameOverrideVm.Value,
					nameOverride =>
					{
						// Writing Model's own value back into the box (as UpdateVmsWithModel does)
						// lands here; the early return stops a needless rebuild.
						if (nameOverride == Model.NameOverride.Value)
						{
							return;
						}

						Model = Rebuild(nameOverride: nameOverride);
						// The display name depends on the override, so it is recomputed from the
						// rebuilt Model.
						DescriptionVm.Value = controller_.GetDisplayName(Model);
					}, disposables);

				this.WatchVmValue(
					SchedulerProvider,
					x => x.OffsetVm.Model,
					offset =>
					{
						// Positions are compared with ValueEquals rather than by reference, so an
						// equal offset held in a new object does not rebuild Model.
						if (offset.ValueEquals(Model.Offset.Value))
						{
							return;
						}

						Model = Rebuild(offset: offset);
					}, disposables);
				
				this.WatchVmValue(
					SchedulerProvider,
					x => x.OnDwellVm.UserInput.Value,
					ondwell =>
					{
						// Doubles are compared within the box's ScaledVariance rather than
						// exactly, so formatting round-trips of the same value do not rebuild
						// Model; the remaining numeric watchers follow the same pattern.
						if (ondwell.IsEqual(Model.OnDwell.Value, OnDwellVm.ScaledVariance))
						{
							return;
						}

						Model = Rebuild(onDwell: ondwell);
					}, disposables);
				
				this.WatchVmValue(
					SchedulerProvider,
					x => x.OffDwellVm.UserInput.Value,
					offdwell =>
					{
						if (offdwell.IsEqual(Model.OffDwell.Value, OffDwellVm.ScaledVariance))
						{
							return;
						}

						Model = Rebuild(offDwell: offdwell);
					}, disposables);
				
				this.WatchVmValue(
					SchedulerProvider,
					x => x.RapidHeightVm.UserInput.Value,
					rapidheight =>
					{
						if (rapidheight.IsEqual(Model.RapidHeight.Value, RapidHeightVm.ScaledVariance))
						{
							return;
						}

						Model = Rebuild(rapidHeight: rapidheight);
					}, disposables);
				
				this.WatchVmValue(
					SchedulerProvider,
					x => x.OperationalHeightVm.UserInput.Value,
					opheight =>
					{
						if (opheight.IsEqual(Model.OperationalHeight.Value, OperationalHeightVm.ScaledVariance))
						{
							return;
						}

						Model = Rebuild(operationalHeight: opheight);
					}, disposables);
				
				this.WatchVmValue(
					SchedulerProvider,
					x => x.FeedRateVm.UserInput.Value,
					feed =>
					{
						if (feed.IsEqual(Model.FeedRate.Value, FeedRateVm.ScaledVariance))
						{
							return;
						}

						Model = Rebuild(feed: feed);
					}, disposables);
				
				this.WatchVmValue(
					SchedulerProvider,
					x => x.PlungeFeedRateVm.UserInput.Value,
					plungefeed =>
					{
						if (plungefeed.IsEqual(Model.PlungeFeedRate.Value, PlungeFeedRateVm.ScaledVariance))
						{
							return;
						}

						Model = Rebuild(plungeFeed: plungefeed);
					}, disposables);
				
				this.WatchVmValue(
					SchedulerProvider,
					x => x.TimeoutSecondsVm.UserInput.Value,
					timeout =>
					{
						if (timeout.IsEqual(Model.TimeoutSeconds.Value, TimeoutSecondsVm.ScaledVariance))
						{
							return;
						}

						Model = Rebuild(timeoutSeconds: timeout);
					}, disposables);
				
				});
			
		}
		
		/// <summary>
		/// Copies Model field by field and replaces only the fields passed in; a null argument
		/// means "keep the current value", so a null cannot be used here to clear a field. The
		/// index is always carried over from Model.
		/// </summary>
		private AttachmentParams Rebuild(
			string nameOverride = null,
			UnitizedPosition offset = null,
			double? onDwell = null,
			double? offDwell = null,
			double? rapidHeight = null,
			double? operationalHeight = null,
			double? feed = null,
			double? plungeFeed = null,
			double? timeoutSeconds = null)
		{
			
			var index = Model.Index.Value;
			var nameOverride_ = nameOverride ?? Model.NameOverride.Value;
			var offset_ = offset ?? Model.Offset.Value;
			var onDwell_ = onDwell ?? Model.OnDwell.Value;
			var offDwell_ = offDwell ?? Model.OffDwell.Value;
			var rapidHeight_ = rapidHeight ?? Model.RapidHeight.Value;
			var operationalHeight_ = operationalHeight ?? Model.OperationalHeight.Value;
			var feed_ = feed ?? Model.FeedRate.Value;
			var plungeFeed_ = plungeFeed ?? Model.PlungeFeedRate.Value;
			var timeoutSeconds_ = timeoutSeconds ?? Model.TimeoutSeconds.Value;
			
			return new AttachmentParams(
				index,
				nameOverride_,
				offset_,
				onDwell_,
				offDwell_,
				rapidHeight_,
				operationalHeight_,
				feed_,
				plungeFeed_,
				timeoutSeconds_);

		}

		/// <summary>
		/// Order matters: the nested offset editor gets its model first, then base.AssignModel sets
		/// Model, then the boxes are refilled. When the watchers see those refilled values they
		/// already equal the new Model and return early.
		/// </summary>
		public override void AssignModel(AttachmentParams model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}
			
			//need to filter nested model
			OffsetVm.AssignModel(model.Offset.Value);
			
			base.AssignModel(model);
			
			UpdateVmsWithModel(model);
		}
		
		/// <summary>
		/// A null model is ignored and leaves every box as it was.
		/// </summary>
		private void UpdateVmsWithModel(AttachmentParams model)
		{

			if (model != null)
			{
				IndexVm.SetValue(model.Index.Value);
				ToolIndexVm.SetValue(controller_.GetToolIndex(model.Index.Value));
				UsesZAxisVm.Value = controller_.GetUsesZ(model.Index.Value);
				IsSpindleVm.Value = controller_.GetIsSpindle(model.Index.Value);
				DescriptionVm.Value = controller_.GetDisplayName(model);
				
				NameOverrideVm.Value = model.NameOverride.Value;
				OnDwellVm.SetValue(model.OnDwell.Value);
				OffDwellVm.SetValue(model.OffDwell.Value);
				RapidHeightVm.SetValue(model.RapidHeight.Value);
				OperationalHeightVm.SetValue(model.OperationalHeight.Value);
				FeedRateVm.SetValue(model.FeedRate.Value);
				PlungeFeedRateVm.SetValue(model.PlungeFeedRate.Value);
				TimeoutSecondsVm.SetValue(model.TimeoutSeconds.Value);
				
				// Height and feed boxes take their units from the offset's linear units; for
				// example, if the abbreviation is "mm", the heights show "mm" and both feed rates
				// show "mm/min". Dwell and timeout boxes keep the seconds units set in
				// CreateViewModels.
				var units = model.Offset.Value.LinearUnits;
				var format = Services.UnitDetailProvider.GetValueFormat(units);
				
				RapidHeightVm.SetDisplayUnits(units.Abbreviation);
				RapidHeightVm.SetValueFormat(format.BaseFormatString, format.BasePrecision);
				
				OperationalHeightVm.SetDisplayUnits(units.Abbreviation);
				OperationalHeightVm.SetValueFormat(format.BaseFormatString, format.BasePrecision);
				
				FeedRateVm.SetDisplayUnits(units.Abbreviation + "/min");
				FeedRateVm.SetValueFormat(format.BaseFormatString, format.BasePrecision);
				
				PlungeFeedRateVm.SetDisplayUnits(units.Abbreviation + "/min");
				PlungeFeedRateVm.SetValueFormat(format.BaseFormatString, format.BasePrecision);
				
			}
			
		}

		/// <summary>
		/// Reads titles from Model, so it needs a non-null Model. Integer and double bounds are the
		/// full type ranges, so these boxes impose no range limits of their own.
		/// </summary>
		private void CreateViewModels()
		{
			
			IndexVm = new TitledIntTextBoxVm(
				Translator.Translate(Model.Index.Title),
				SchedulerProvider,
				Translator,
				int.MinValue,
				int.MaxValue);
			
			DescriptionVm = new TitledValueVm<string>()
			{
				Title = Translator.Translate("Name")
			};
			
			NameOverrideVm = new TitledValueVm<string>()
			{
				Title = Translator.Translate(Model.NameOverride.Title)
			};
			
			UsesZAxisVm = new TitledValueVm<bool>()
			{
				Title = Translator.Translate("Uses Z Axis")
			};
			
			OffsetVm = new UnitizedPositionVm(Services)
			{
				Title = Translator.Translate(Model.Offset.Title)
			};
			
			ToolIndexVm = new TitledIntTextBoxVm(
				Translator.Translate("Tool Number"),
				SchedulerProvider,
				Translator,
				int.MinValue,
				int.MaxValue);
			
			// The seconds unit and its format are shared by the two dwell boxes and the timeout
			// box.
			var seconds = Services.UnitDetailProvider.GetUnitByAbbreviation("s");
			var secondsformat = Services.UnitDetailProvider.GetValueFormat(seconds);
			
			OnDwellVm = new TitledDoubleTextBoxVm(
				Translator.Translate(Model.OnDwell.Title),
				SchedulerProvider,
				Translator,
				double.MinValue,
				double.MaxValue);
			OnDwellVm.SetDisplayUnits(seconds.Abbreviation);
			OnDwellVm.SetValueFormat(secondsformat.BaseFormatString, secondsformat.BasePrecision);
			
			OffDwellVm = new TitledDoubleTextBoxVm(
				Translator.Translate(Model.OffDwell.Title),
				SchedulerProvider,
				Translator,
				double.MinValue,
				double.MaxValue);
			OffDwellVm.SetDisplayUnits(seconds.Abbreviation);
			OffDwellVm.SetValueFormat(secondsformat.BaseFormatString, secondsformat.BasePrecision);
			
			RapidHeightVm = new TitledDoubleTextBoxVm(
				Translator.Translate(Model.RapidHeight.Title),
				SchedulerProvider,
				Translator,
				double.MinValue,
				double.MaxValue);
			
			OperationalHeightVm = new TitledDoubleTextBoxVm(
				Translator.Translate(Model.OperationalHeight.Title),
				SchedulerProvider,
				Translator,
				double.MinValue,
				double.MaxValue);
			
			FeedRateVm = new TitledDoubleTextBoxVm(
				Translator.Translate(Model.FeedRate.Title),
				SchedulerProvider,
				Translator,
				double.MinValue,
				double.MaxValue);
			
			PlungeFeedRateVm = new TitledDoubleTextBoxVm(
				Translator.Translate(Model.PlungeFeedRate.Title),
				SchedulerProvider,
				Translator,
				double.MinValue,
				double.MaxValue);
			
			IsSpindleVm = new TitledValueVm<bool>()
			{
				Title = Translator.Translate("Is Spindle")
			};
			
			TimeoutSecondsVm = new TitledDoubleTextBoxVm(
				Translator.Translate(Model.TimeoutSeconds.Title),
				SchedulerProvider,
				Translator,
				double.MinValue,
				double.MaxValue);
			TimeoutSecondsVm.SetDisplayUnits(seconds.Abbreviation);
			TimeoutSecondsVm.SetValueFormat(secondsformat.BaseFormatString, secondsformat.BasePrecision);
			
		}
		
	}
	
}
