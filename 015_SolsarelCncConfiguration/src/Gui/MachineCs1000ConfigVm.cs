/*
 * Edits one CS1000 slave configuration through four titled fields and an optional
 * distributed-clock sub-editor, and keeps an immutable model in step with them. CreateVms builds
 * the field view models from the default model's titles. On activation the fields are filled from
 * the model and watchers are attached that rebuild the whole model when one field changes. A Model
 * subscription then writes every new model back into the fields on the dispatcher. The equality
 * check in each watcher ends that round trip once field and model agree.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core;
using Solsarel.Core.Gui;

using ReactiveUI;


namespace Solsarel.Cnc.Configuration.Gui
{
#region class MachineCs1000ConfigVm

/// <summary>
/// The debugger shows the slave id, followed by the slave type in parentheses.
/// </summary>
[DebuggerDisplay("{SlaveIdVm.Value} ({SlaveTypeVm.Value})")]
public class MachineCs1000ConfigVm : MachineEditableVmBase<MachineCs1000Config>, IHierarchicalVm
{
	/// <summary>
	/// Backing field for HierarchicalName, built from the model title and slave id.
	/// </summary>
	private string hierarchicalName_;
	private IHierarchicalVm selectedChild_;

	public TitledValueVm<string> SlaveIdVm {get; private set;}
	public TitledValueVm<string> SlaveTypeVm {get; private set;}
	public TitledValueVm<bool> DefaultGpioProviderVm {get; private set;}
	public TitledValueVm<bool> OptionalVm {get; private set;}

	public OptionalEditableVm<MachineEthercatDcConfig> DcConfigVm {get; private set;}

	// IHierarchicalVm — declared here because this class adopts the contract
	public string HierarchicalName
	{
		get {return hierarchicalName_;}
		set {this.RaiseAndSetIfChanged(ref hierarchicalName_, value);}
	}
	public IHierarchicalVm SelectedChild
	{
		get {return selectedChild_;}
		set {this.RaiseAndSetIfChanged(ref selectedChild_, value);}
	}
	/// <summary>
	/// This is a leaf in the hierarchy: the getter returns null rather than an empty collection, so
	/// callers walking the tree must test for null.
	/// </summary>
	public ReadOnlyObservableCollection<IHierarchicalVm> Children
	{
		get {return null;}
	}


	public MachineCs1000ConfigVm(EditingVmCommonServices services) : base(services)
	{
		// Model must be set before CreateVms, which reads the titles of SlaveIdProp, SlaveTypeProp
		// and the other properties from it.
		this.Model = MachineCs1000Config.GetDefaultConfig();

		this.CreateVms();
		// The name is the title and slave id joined by one space, for example title "T" and id "5"
		// give "T 5".
		this.HierarchicalName = this.Model?.ComponentConfigTitle + " " + this.Model?.SlaveIdProp.Value;

		#region ViewModel creation — MachineCs1000ConfigVm

		// Everything subscribed here is added to disposables, so it is torn down on deactivation
		// and rebuilt on the next activation.
		this.WhenActivated(disposables =>
		{
			this.UpdateVmsFromConfig(this.Model);
			this.CreateWatchers(disposables);

			// WhenAnyValue also emits the current Model at once. ObserveOn makes the field updates
			// run on the dispatcher even when a watcher replaced the model elsewhere.
			this.WhenAnyValue(x => x.Model)
				.ObserveOn(this.SchedulerProvider.Dispatcher)
				.Subscribe(model => this.UpdateVmsFromConfig(model))
				.DisposeWith(disposables);
		});

		#endregion
	}

	/// <summary>
	/// A null model is ignored silently. The DC sub-editor gets its part first, so when Model then
	/// changes, the DC watcher already sees the same DcConfig and does not rebuild the model again.
	/// </summary>
	public override void AssignModel(MachineCs1000Config model)
	{
		if (model != null)
		{
			this.DcConfigVm.AssignModel(model.DcConfig);

			base.AssignModel(model);
			this.UpdateVmsFromConfig(this.Model);
		}
	}

	/// <summary>
	/// Copies model values into the fields and refreshes HierarchicalName. Writing a field fires
	/// its watcher, whose equality check then returns without replacing the model.
	/// </summary>
	private void UpdateVmsFromConfig(MachineCs1000Config config)
	{
		if (config != null)
		{
			this.HierarchicalName = config.ComponentConfigTitle + " " + config.SlaveIdProp.Value;
			this.SlaveIdVm.Value = config.SlaveIdProp.Value;
			this.SlaveTypeVm.Value = config.SlaveTypeProp.Value;
			this.DefaultGpioProviderVm.Value = config.DefaultGpioProvider.Value;
			this.OptionalVm.Value = config.Optional.Value;
		}
	}

	/// <summary>
	/// Only titles are set here; values are filled on activation or by AssignModel.
	/// </summary>
	private void CreateVms()
	{
		this.SlaveIdVm = new TitledValueVm<string>{Title = this.Translator.Translate(this.Model.SlaveIdProp.Title)};
		this.SlaveTypeVm = new TitledValueVm<string>{Title = this.Translator.Translate(this.Model.SlaveTypeProp.Title)};
		this.DefaultGpioProviderVm = new TitledValueVm<bool>{Title = this.Translator.Translate(this.Model.DefaultGpioProvider.Title)};
		this.OptionalVm = new TitledValueVm<bool>{Title = this.Translator.Translate(this.Model.Optional.Title)};

		this.DcConfigVm = new OptionalEditableVm<MachineEthercatDcConfig>(this.SchedulerProvider,
		                                                                  this.Translator,
		                                                                  new MachineEthercatDcConfigVm(this.Services),
		                                                                  "Distributed Clock");
	}

	/// <summary>
	/// Each watcher replaces the model with a new MachineCs1000Config that copies every other value
	/// and swaps in the changed one. All five pass the same 250 argument to WatchVmValue.
	/// </summary>
	private void CreateWatchers(CompositeDisposable disposables)
	{
		this.WatchVmValue(this.SchedulerProvider, x => x.SlaveIdVm.Value, (string slaveId) =>
		{
			// The trimmed id is the one stored in the new model.
			var sid = slaveId.Trim();
			if (slaveId == this.Model.SlaveIdProp.Value) {return;}
			this.Model = new MachineCs1000Config(sid,
			                                     this.Model.SlaveTypeProp.Value,
			                                     this.Model.DefaultGpioProvider.Value,
			                                     this.Model.Optional.Value,
			                                     this.Model.DcConfig);
		}, disposables, 250);

		this.WatchVmValue(this.SchedulerProvider, x => x.SlaveTypeVm.Value, (string slavetype) =>
		{
			var st = slavetype.Trim();
			if (st == this.Model.SlaveTypeProp.Value) {return;}
			this.Model = new MachineCs1000Config(this.Model.SlaveIdProp.Value,
			                                     st,
			                                     this.Model.DefaultGpioProvider.Value,
			                                     this.Model.Optional.Value,
			                                     this.Model.DcConfig);
		}, disposables, 250);

		this.WatchVmValue(this.SchedulerProvider, x => x.DefaultGpioProviderVm.Value, (bool defaultGpio) =>
		{
			if (defaultGpio == this.Model.DefaultGpioProvider.Value) {return;}
			this.Model = new MachineCs1000Config(this.Model.SlaveIdProp.Value,
			                                     this.Model.SlaveTypeProp.Value,
			                                     defaultGpio,
			                                     this.Model.Optional.Value,
			                                     this.Model.DcConfig);
		}, disposables, 250);

		this.WatchVmValue(this.SchedulerProvider, x => x.OptionalVm.Value, (bool optional) =>
		{
			if (optional == this.Model.Optional.Value) {return;}
			this.Model = new MachineCs1000Config(this.Model.SlaveIdProp.Value,
			                                     this.Model.SlaveTypeProp.Value,
			                                     this.Model.DefaultGpioProvider.Value,
			                                     optional,
			                                     this.Model.DcConfig);
		}, disposables, 250);

		// This watcher reacts to the sub-editor's model, so toggling or editing the distributed
		// clock also produces a new CS1000 model.
		this.WatchVmValue(this.SchedulerProvider, x => x.DcConfigVm.Model, (MachineEthercatDcConfig dc) =>
		{
			if (dc == this.Model.DcConfig) {return;}
			this.Model = new MachineCs1000Config(this.Model.SlaveIdProp.Value,
			                                     this.Model.SlaveTypeProp.Value,
			                                     this.Model.DefaultGpioProvider.Value,
			                                     this.Model.Optional.Value,
			                                     dc);
		}, disposables, 250);
	}
}

#endregion
}
