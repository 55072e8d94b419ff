/*
 * Edits the enable configuration, which is made of two optional GPIO settings: an enable output
 * and an enable fault input. Each is handled by its own optional sub-editor. On activation the
 * sub-editors receive the model's parts, and watchers on their models build a new
 * MachineEnableConfig from the changed part and the other, unchanged part. Unlike the other
 * editors, there is no Model subscription, so AssignModel is what pushes an outside model into the
 * sub-editors.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core.Gui;

using ReactiveUI;


namespace Solsarel.Cnc.Configuration.Gui
{
#region class MachineEnableConfigVm

public class MachineEnableConfigVm : MachineEditableVmBase<MachineEnableConfig>, IHierarchicalVm
{
	private IHierarchicalVm selectedChild_;

	public string HierarchicalName
	{
		get {return this.Model?.ComponentConfigTitle;}
	}
	public ReadOnlyObservableCollection<IHierarchicalVm> Children
	{
		get {return null;}
	}
	public IHierarchicalVm SelectedChild
	{
		get {return selectedChild_;}
		set {this.RaiseAndSetIfChanged(ref selectedChild_, value);}
	}

	public OptionalEditableVm<MachineGpioConfig> OutputVm {get; private set;}
	public OptionalEditableVm<MachineGpioConfig> FaultVm {get; private set;}


	public MachineEnableConfigVm(EditingVmCommonServices services) : base(services)
	{
		this.Model = MachineEnableConfig.GetDefaultConfig();

		// Both sub-editors use separate MachineGpioConfigVm instances, so output and fault never
		// share editing state.
		this.OutputVm = new OptionalEditableVm<MachineGpioConfig>(this.SchedulerProvider,
		                                                          this.Translator,
		                                                          new MachineGpioConfigVm(this.Services),
		                                                          "Enable Output");
		this.FaultVm = new OptionalEditableVm<MachineGpioConfig>(this.SchedulerProvider,
		                                                         this.Translator,
		                                                         new MachineGpioConfigVm(this.Services),
		                                                         "Enable Fault Input");

		#region ViewModel creation — MachineEnableConfigVm

		this.WhenActivated(disposables =>
		{
			// This syncs the sub-editors with whatever model is current at activation time.
			this.OutputVm.AssignModel(this.Model.Output);
			this.FaultVm.AssignModel(this.Model.Fault);

			this.WatchVmValue(this.SchedulerProvider, x => x.OutputVm.Model, (MachineGpioConfig output) =>
			{
				// If the sub-editor still holds the model's own part, nothing is rebuilt.
				if (output == this.Model?.Output) {return;}
				this.Model = new MachineEnableConfig(output, this.Model.Fault);
			}, disposables, 250);

			this.WatchVmValue(this.SchedulerProvider, x => x.FaultVm.Model, (MachineGpioConfig fault) =>
			{
				if (fault == this.Model?.Fault) {return;}
				this.Model = new MachineEnableConfig(this.Model.Output, fault);
			}, disposables, 250);
		});

		#endregion
	}
	/// <summary>
	/// Sub-editors are assigned before the base stores the model, so the watchers find their models
	/// already equal to the new parts.
	/// </summary>
	public override void AssignModel(MachineEnableConfig model)
	{
		if (model == null) {throw new ArgumentNullException(nameof(model));}
		this.OutputVm.AssignModel(model.Output);
		this.FaultVm.AssignModel(model.Fault);
		base.AssignModel(model);
	}
}

#endregion
}
