/*
 * Edits one EtherCAT axis entry: slave id, slave type, a scale factor, and an optional
 * distributed-clock sub-editor. CreateVms builds the fields from the default model's titles. On
 * activation the fields are filled, and watchers rebuild the immutable MachineEthercatAxisConfig
 * when one field changes. A Model subscription writes each new model back into the fields on the
 * dispatcher, and the equality checks stop that round trip.
 */
using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core;
using Solsarel.Core.Gui;

using ReactiveUI;


namespace Solsarel.Cnc.Configuration.Gui
{
#region class MachineEthercatAxisConfigVm

/// <summary>
/// The debugger shows the slave id, followed by the slave type in parentheses.
/// </summary>
[DebuggerDisplay("{SlaveIdVm.Value} ({SlaveTypeVm.Value})")]
public class MachineEthercatAxisConfigVm : MachineEditableVmBase<MachineEthercatAxisConfig>
{
	public TitledValueVm<string> SlaveIdVm {get; private set;}
	public TitledDoubleTextBoxVm ScaleVm {get; private set;}
	public TitledValueVm<string> SlaveTypeVm {get; private set;}

	public OptionalEditableVm<MachineEthercatDcConfig> DcConfigVm {get; private set;}

	public MachineEthercatAxisConfigVm(EditingVmCommonServices services) : base(services)
	{
		this.Model = MachineEthercatAxisConfig.GetDefaultConfig();

		this.CreateVms();

		#region ViewModel creation — MachineEthercatAxisConfigVm

		this.WhenActivated(disposables =>
		{
			this.UpdateVmsFromConfig(this.Model);
			this.CreateWatchers(disposables);

			this.WhenAnyValue(x => x.Model)
				.ObserveOn(this.SchedulerProvider.Dispatcher)
				.Subscribe((MachineEthercatAxisConfig model) => {this.UpdateVmsFromConfig(model);})
				.DisposeWith(disposables);
		});

		#endregion
	}

	/// <summary>
	/// A null model is ignored. The DC sub-editor is assigned first, so its watcher sees an equal
	/// DcConfig and does not replace the model that base.AssignModel just stored.
	/// </summary>
	public override void AssignModel(MachineEthercatAxisConfig model)
	{
		if (model != null)
		{
			this.DcConfigVm.AssignModel(model.DcConfig);

			base.AssignModel(model);
			this.UpdateVmsFromConfig(this.Model);
		}
	}

	private void UpdateVmsFromConfig(MachineEthercatAxisConfig config)
	{
		if (config != null)
		{
			this.SlaveIdVm.Value = config.SlaveIdProp.Value;
			this.SlaveTypeVm.Value = config.SlaveTypeProp.Value;
			this.ScaleVm.SetValue(config.Scale.Value);
		}
	}

	private void CreateVms()
	{
		this.SlaveIdVm = new TitledValueVm<string>{Title = this.Translator.Translate(this.Model.SlaveIdProp.Title)};
		this.SlaveTypeVm = new TitledValueVm<string>{Title = this.Translator.Translate(this.Model.SlaveTypeProp.Title)};
		// Scale accepts values from 0 up to double.MaxValue and uses the same twelve-decimal
		// format as the display editor.
		this.ScaleVm = new TitledDoubleTextBoxVm(this.Translator.Translate(this.Model.Scale.Title),
		                                         this.SchedulerProvider,
		                                         this.Translator, 0, double.MaxValue);
		this.ScaleVm.SetValueFormat("0.0###########", 12);

		this.DcConfigVm = new OptionalEditableVm<MachineEthercatDcConfig>(this.SchedulerProvider,
		                                                                  this.Translator,
		                                                                  new MachineEthercatDcConfigVm(this.Services),
		                                                                  "Distributed Clock");
	}

	/// <summary>
	/// Each watcher copies every other value from the current model into a new
	/// MachineEthercatAxisConfig and swaps in only the changed one.
	/// </summary>
	private void CreateWatchers(CompositeDisposable disposables)
	{
		this.WatchVmValue(this.SchedulerProvider, x => x.SlaveIdVm.Value, (string slaveId) =>
		{
			var sid = slaveId.Trim();
			if (slaveId == this.Model.SlaveIdProp.Value) {return;}
			this.Model = new MachineEthercatAxisConfig(sid,
			                                      this.Model.SlaveTypeProp.Value,
			                                      this.Model.Scale.Value,
			                                      this.Model.DcConfig);
		}, disposables, 250);

		this.WatchVmValue(this.SchedulerProvider, x => x.SlaveTypeVm.Value, (string slavetype) =>
		{
			var st = slavetype.Trim();
			if (st == this.Model.SlaveTypeProp.Value) {return;}
			this.Model = new MachineEthercatAxisConfig(this.Model.SlaveIdProp.Value,
			                                      st,
			                                      this.Model.Scale.Value,
			                                      this.Model.DcConfig);
		}, disposables, 250);

		this.WatchVmValue(this.SchedulerProvider, x => x.ScaleVm.UserInput.Value, (double stepscale) =>
		{
			// The scale is compared within the text box's own ScaledVariance, so a difference
			// smaller than that keeps the current model.
			if (stepscale.IsEqual(this.Model.Scale.Value, this.ScaleVm.ScaledVariance)) {return;}
			this.Model = new MachineEthercatAxisConfig(this.Model.SlaveIdProp.Value,
			                                      this.Model.SlaveTypeProp.Value,
			                                      stepscale,
			                                         this.Model.DcConfig);
		}, disposables, 250);

		// Changes inside the distributed-clock sub-editor reach the axis model through this
		// watcher.
		this.WatchVmValue(this.SchedulerProvider, x => x.DcConfigVm.Model, (MachineEthercatDcConfig dc) =>
		{
			if (dc == this.Model.DcConfig) {return;}
			this.Model = new MachineEthercatAxisConfig(this.Model.SlaveIdProp.Value,
			                                      this.Model.SlaveTypeProp.Value,
			                                      this.Model.Scale.Value,
			                                      dc);
		}, disposables, 250);
	}
}

#endregion
}
