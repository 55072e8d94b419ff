/*
 * Edits one probe configuration through a set of titled text-box view models and sends it to the
 * machine with the save command. The model is never changed in place. Each watcher set up on
 * activation builds a whole new ProbeConfig, copying every field from the current Model and
 * swapping in the one edited value. Overtravel has no box and is carried through unchanged. Data
 * flows the other way through UpdateVmsWithModel, which pushes a model into the boxes and sets
 * their units and formats; it runs on activation and from AssignModel. The five probe radii are
 * kept in the offset position's X, Y, Z, U and V fields.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Numeric;
using ReactiveUI;
using Solsarel.Core.Units;


namespace Solsarel.Cnc.Machine.Probing.Gui
{
	public class ProbeConfigVm : EditableVmBase<ProbeConfig> 
	{
		public TitledIntTextBoxVm IndexVm { get; private set; }
		public TitledValueVm<string> DescriptionVm { get; private set; }
		public TitledDoubleTextBoxVm XPlusRadiusVm { get; private set;}
		public TitledDoubleTextBoxVm YPlusRadiusVm { get; private set;}
		public TitledDoubleTextBoxVm ZMinusRadiusVm { get; private set;}
		public TitledDoubleTextBoxVm XMinusRadiusVm { get; private set;}
		public TitledDoubleTextBoxVm YMinusRadiusVm { get; private set;}
		public TitledDoubleTextBoxVm HighFeedVm { get; private set; }
		public TitledDoubleTextBoxVm LowFeedVm { get; private set; }
		public TitledDoubleTextBoxVm RetryDwellTimeSecondsVm { get; private set; }
		public TitledDoubleTextBoxVm DiameterVm { get; private set; }
		public string ProbeRadiusGroupTitle { get; }

		public string AssignSettingsTitle { get; }
		public ReactiveCommand<Unit, Unit> AssignSettings { get; }
		
		/// <summary>
		/// Receives the current Model each time AssignSettings runs, and its EnabledObs decides
		/// whether that command can execute.
		/// </summary>
		private readonly ICommandHandler<MachineProbeSettingCommand> handler_;
		
		public ProbeConfigVm(EditingVmCommonServices services, ICommandHandler<MachineProbeSettingCommand> handler)
			: base(services)
		{
			handler_ = handler ?? throw new ArgumentNullException(nameof(handler));

			ProbeRadiusGroupTitle = Translator.Translate("Probe Radius");
			AssignSettingsTitle = Translator.Translate("Save Probe Settings");

			// Model must be set before CreateViewModels, because that method reads the titles of
			// the model's fields. The default uses the user's length unit and the "deg" angular
			// unit.
			Model = ProbeConfig.GetDefaultConfig(Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Length),
				Services.UnitDetailProvider.GetUnitByAbbreviation("deg"));

			CreateViewModels();

			// Sends whatever Model holds when the command executes, so every edit the watchers
			// have already folded in is saved. Whether the command is enabled follows the handler
			// and is observed on the dispatcher.
			AssignSettings = ReactiveCommand.Create(() =>
			{
				handler_.Execute(new MachineProbeSettingCommand(Model));
			}, handler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

			// Subscriptions made here go into disposables and end when the view deactivates. The
			// boxes are refreshed from Model first, so each activation starts from the current
			// model.
			this.WhenActivated((disposables) => {
				UpdateVmsWithModel(Model);
				this.WatchVmValue(SchedulerProvider, x => x.IndexVm.UserInput.Value, (index) => {

					// Index is compared exactly, so a value equal to the model's does nothing and
					// Model is only replaced on a real change.
					if (index == Model.Index.Value)
						return;

					Model = new ProbeConfig(index,
						Model.Description.Value,
						Model.Offset.Value,
						Model.HighFeed.Value,
						Model.LowFeed.Value,
						Model.RetryDwellTimeSeconds.Value,
						Model.Diameter.Value,
						Model.Overtravel.Value);

				}, disposables);
				
				this.WatchVmValue(SchedulerProvider, x => x.DescriptionVm.Value, (desc) => {
					
					// An unchanged description, by string equality, leaves Model alone.
					if (desc == Model.Description.Value)
						return;

					Model = new ProbeConfig(Model.Index.Value, desc,
						Model.Offset.Value,
						Model.HighFeed.Value,
						Model.LowFeed.Value,
						Model.RetryDwellTimeSeconds.Value,
						Model.Diameter.Value,
						Model.Overtravel.Value);					

				}, disposables); 
				
				this.WatchVmValue(SchedulerProvider, x => x.XPlusRadiusVm.UserInput.Value, (val) => {

					// Doubles are compared within the box's ScaledVariance rather than exactly, so
					// a value that differs from the stored X by less than that tolerance does not
					// rebuild the model.
					if (val.IsEqual(Model.Offset.Value.Position.X, XPlusRadiusVm.ScaledVariance))
						return;

					// The new Position starts from the current offset position and only X is set.
					// It is then wrapped in a UnitizedPosition with the offset's existing linear
					// and angular units, so the radii stay in the model's units.
					var pos = new Position(Model.Offset.Value.Position);
					pos.X = val;

					Model = new ProbeConfig(Model.Index.Value, Model.Description.Value,
								new UnitizedPosition(Model.Offset.Value.LinearUnits, Model.Offset.Value.AngularUnits, pos),
								Model.HighFeed.Value,
								Model.LowFeed.Value,
								Model.RetryDwellTimeSeconds.Value,
								Model.Diameter.Value,
								Model.Overtravel.Value);					

				}, disposables); 
				
					this.WatchVmValue(SchedulerProvider, x => x.YPlusRadiusVm.UserInput.Value, (val) => {

					if (val.IsEqual(Model.Offset.Value.Position.Y, YPlusRadiusVm.ScaledVariance))
						return;

					var pos = new Position(Model.Offset.Value.Position);
					pos.Y = val;

					Model = new ProbeConfig(Model.Index.Value, Model.Description.Value,		
								new UnitizedPosition(Model.Offset.Value.LinearUnits, Model.Offset.Value.AngularUnits, pos),
								Model.HighFeed.Value,
								Model.LowFeed.Value,
								Model.RetryDwellTimeSeconds.Value,
								Model.Diameter.Value,
								Model.Overtravel.Value);	

				}, disposables);
				
					this.WatchVmValue(SchedulerProvider, x => x.ZMinusRadiusVm.UserInput.Value, (val) => {

					if (val.IsEqual(Model.Offset.Value.Position.Z, ZMinusRadiusVm.ScaledVariance))
						return;

					var pos = new Position(Model.Offset.Value.Position);
					pos.Z = val;

					Model = new ProbeConfig(Model.Index.Value, Model.Description.Value,
							new UnitizedPosition(Model.Offset.Value.LinearUnits, Model.Offset.Value.AngularUnits, pos),
							Model.HighFeed.Value,
							Model.LowFeed.Value,
							Model.RetryDwellTimeSeconds.Value,
							Model.Diameter.Value,
							Model.Overtravel.Value);				

				}, disposables);
				
				this.WatchVmValue(SchedulerProvider, x => x.XMinusRadiusVm.UserInput.Value, (val) => {

					// The X− radius is stored in the position's U field.
					if (val.IsEqual(Model.Offset.Value.Position.U, XMinusRadiusVm.ScaledVariance))
						return;

					var pos = new Position(Model.Offset.Value.Position);
					pos.U = val;

					Model = new ProbeConfig(Model.Index.Value, Model.Description.Value,
							new UnitizedPosition(Model.Offset.Value.LinearUnits, Model.Offset.Value.AngularUnits, pos),
							Model.HighFeed.Value,
							Model.LowFeed.Value,
							Model.RetryDwellTimeSeconds.Value,
							Model.Diameter.Value,
							Model.Overtravel.Value);

				}, disposables);
				
				this.WatchVmValue(SchedulerProvider, x => x.YMinusRadiusVm.UserInput.Value, (val) => {

					// The Y− radius is stored in the position's V field.
					if (val.IsEqual(Model.Offset.Value.Position.V, YMinusRadiusVm.ScaledVariance))
						return;

					var pos = new Position(Model.Offset.Value.Position);
					pos.V = val;

					Model = new ProbeConfig(Model.Index.Value, Model.Description.Value,
							new UnitizedPosition(Model.Offset.Value.LinearUnits, Model.Offset.Value.AngularUnits, pos),
							Model.HighFeed.Value,
							Model.LowFeed.Value,
							Model.RetryDwellTimeSeconds.Value,
							Model.Diameter.Value,
							Model.Overtravel.Value);					

				}, disposables);
				
				this.WatchVmValue(SchedulerProvider, x => x.HighFeedVm.UserInput.Value, (highfeed) => {

					// Feed rates, dwell time and diameter are direct ProbeConfig arguments, so
					// they are replaced without touching the offset.
					if (highfeed.IsEqual(Model.HighFeed.Value, HighFeedVm.ScaledVariance))
						return;

					Model = new ProbeConfig(Model.Index.Value, Model.Description.Value,
						Model.Offset.Value,
						highfeed,
						Model.LowFeed.Value,
						Model.RetryDwellTimeSeconds.Value,
						Model.Diameter.Value,
						Model.Overtravel.Value);

				}, disposables);
				
					this.WatchVmValue(SchedulerProvider, x => x.LowFeedVm.UserInput.Value, (lowfeed) => {
						
					if (lowfeed.IsEqual(Model.LowFeed.Value, LowFeedVm.ScaledVariance))
						return;

					Model = new ProbeConfig(Model.Index.Value, Model.Description.Value,
						Model.Offset.Value,
						Model.HighFeed.Value,
						lowfeed,
						Model.RetryDwellTimeSeconds.Value,
						Model.Diameter.Value,
						Model.Overtravel.Value);

				}, disposables);
				
					this.WatchVmValue(SchedulerProvider, x => x.RetryDwellTimeSecondsVm.UserInput.Value, (timeout) => {
						
					if (timeout.IsEqual(Model.RetryDwellTimeSeconds.Value, RetryDwellTimeSecondsVm.ScaledVariance))
						return;

					Model = new ProbeConfig(Model.Index.Value, Model.Description.Value,
						Model.Offset.Value,
						Model.HighFeed.Value,
						Model.LowFeed.Value,
						timeout,
						Model.Diameter.Value,
						Model.Overtravel.Value);

				}, disposables);
				
				this.WatchVmValue(SchedulerProvider, x => x.DiameterVm.UserInput.Value, (diameter) => {

					if (diameter.IsEqual(Model.Diameter.Value, DiameterVm.ScaledVariance))
						return;

					Model = new ProbeConfig(Model.Index.Value, Model.Description.Value,
						Model.Offset.Value,
						Model.HighFeed.Value,
						Model.LowFeed.Value,
						Model.RetryDwellTimeSeconds.Value,
						diameter,
						Model.Overtravel.Value);

				}, disposables);

			});		
		}

		/// <summary>
		/// Rejects null, then lets the base store the model before the boxes are refreshed from it.
		/// </summary>
		public override void AssignModel(ProbeConfig model)
		{
			if (model == null)
				throw new ArgumentNullException(nameof(model));

			base.AssignModel(model);
			UpdateVmsWithModel(model);
		}

		/// <summary>
		/// Null is ignored here rather than thrown as in AssignModel, since this also runs on
		/// activation with whatever Model holds.
		/// </summary>
		private void UpdateVmsWithModel(ProbeConfig model)
		{
			if (model != null)
			{
				IndexVm.SetValue(model.Index.Value);
				DescriptionVm.Value = model.Description.Value;
				HighFeedVm.SetValue(model.HighFeed.Value);
				LowFeedVm.SetValue(model.LowFeed.Value);
				RetryDwellTimeSecondsVm.SetValue(model.RetryDwellTimeSeconds.Value);
				DiameterVm.SetValue(model.Diameter.Value);

				var pos = model.Offset.Value.Position; 

				XPlusRadiusVm.SetValue(pos.X);
				YPlusRadiusVm.SetValue(pos.Y);
				ZMinusRadiusVm.SetValue(pos.Z);
				XMinusRadiusVm.SetValue(pos.U);
				YMinusRadiusVm.SetValue(pos.V);

				// Every length-based box takes its units and format from the model's offset linear
				// unit, so assigning a model in another unit relabels them. For a unit abbreviated
				// "mm", the feeds show "mm/min" and the diameter and radii show "mm".
				var linearDetail = model.Offset.Value.LinearUnits;

				var linearFormat = Services.UnitDetailProvider.GetValueFormat(linearDetail);

				HighFeedVm.SetDisplayUnits($"{ linearDetail.Abbreviation }/min");
				// Feeds use the base format string and base precision of the linear unit, the same
				// as the diameter and radii.
				HighFeedVm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);

				LowFeedVm.SetDisplayUnits($"{ linearDetail.Abbreviation }/min");
				LowFeedVm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);
				
				DiameterVm.SetDisplayUnits(linearDetail.Abbreviation);
				DiameterVm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);
		
				foreach(var vm in new [] {
					XPlusRadiusVm,
					YPlusRadiusVm,
					ZMinusRadiusVm,
					XMinusRadiusVm,
					YMinusRadiusVm
				})
				{
					vm.SetDisplayUnits(linearDetail.Abbreviation);
					vm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);
				}
			}
		}

		private void CreateViewModels()
		{
			// The int box accepts the full int range and every double box the full double range,
			// so these bounds never narrow what can be typed.
			IndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.Index.Title), SchedulerProvider, 
				Translator, int.MinValue, int.MaxValue);

			DescriptionVm = new TitledValueVm<string> { Title = Translator.Translate(Model.Description.Title) };

			XPlusRadiusVm = new TitledDoubleTextBoxVm(Translator.Translate("X+"), SchedulerProvider,
				Translator, double.MinValue, double.MaxValue);

			YPlusRadiusVm = new TitledDoubleTextBoxVm(Translator.Translate("Y+"), SchedulerProvider,
				Translator, double.MinValue, double.MaxValue);

			ZMinusRadiusVm = new TitledDoubleTextBoxVm(Translator.Translate("Z−"), SchedulerProvider,
				Translator, double.MinValue, double.MaxValue);

			XMinusRadiusVm = new TitledDoubleTextBoxVm(Translator.Translate("X−"), SchedulerProvider,
				Translator, double.MinValue, double.MaxValue);

			YMinusRadiusVm = new TitledDoubleTextBoxVm(Translator.Translate("Y−"), SchedulerProvider,
				Translator, double.MinValue, double.MaxValue);

			// The dwell box is the only one whose units come from the seconds unit instead of the
			// model. It is set once here with the fine format and precision, and
			// UpdateVmsWithModel leaves it unchanged.
			var units = Services.UnitDetailProvider.GetUnitByAbbreviation("s");
			var valueFormat = Services.UnitDetailProvider.GetValueFormat(units);

			HighFeedVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.HighFeed.Title), SchedulerProvider,
				Translator, double.MinValue, double.MaxValue);

			LowFeedVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.LowFeed.Title), SchedulerProvider,
				Translator, double.MinValue, double.MaxValue);

			RetryDwellTimeSecondsVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.RetryDwellTimeSeconds.Title), 
				SchedulerProvider, Translator, double.MinValue, double.MaxValue);

			RetryDwellTimeSecondsVm.SetDisplayUnits(units.Abbreviation);
			RetryDwellTimeSecondsVm.SetValueFormat(valueFormat.FineFormatString, valueFormat.FinePrecision);

			DiameterVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.Diameter.Title), 
				SchedulerProvider, Translator, double.MinValue, double.MaxValue);
		}
	}
}
