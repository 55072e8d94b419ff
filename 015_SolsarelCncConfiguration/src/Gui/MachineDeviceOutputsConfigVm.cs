/*
 * Edits the single CommandValidNet value of the device outputs configuration. The constructor
 * fills the field from the default model. On activation a watcher replaces the immutable model
 * when the cleaned text differs from it, and a Model subscription writes each new model back into
 * the field on the dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core.Gui;

using ReactiveUI;


namespace Solsarel.Cnc.Configuration.Gui
{
#region class MachineDeviceOutputsConfigVm

public class MachineDeviceOutputsConfigVm : MachineEditableVmBase<MachineDeviceOutputsConfig>, IHierarchicalVm
{
	private IHierarchicalVm selectedChild_;

	public string HierarchicalName
	{
		// The name has no setter of its own; it always reflects the current model's title.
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

	public TitledValueVm<string> CommandValidNetVm {get;}


	public MachineDeviceOutputsConfigVm(EditingVmCommonServices services) : base(services)
	{
		this.Model = MachineDeviceOutputsConfig.GetDefaultConfig();
		this.CommandValidNetVm = new TitledValueVm<string>{Title = this.Translator.Translate(this.Model.CommandValidNet.Title)};

		this.UpdateVmsWithConfig(this.Model);

		#region ViewModel creation — MachineDeviceOutputsConfigVm

		this.WhenActivated(disposables =>
		{
			this.UpdateVmsWithConfig(this.Model);

			this.WatchVmValue(this.SchedulerProvider, x => x.CommandValidNetVm.Value, (string raw) =>
			{
				// Blank or whitespace-only input falls back to a fixed default instead of storing
				// empty text. Other input is trimmed, so "  x " is stored as "x".
				var isv = string.IsNullOrWhiteSpace(raw) ? "mach-en" : raw.Trim();
				if (isv == this.Model.CommandValidNet.Value) {return;}
				this.Model = new MachineDeviceOutputsConfig(isv);
			}, disposables, 250);

			this.WhenAnyValue(x => x.Model)
				.ObserveOn(this.SchedulerProvider.Dispatcher)
				.Subscribe(this.UpdateVmsWithConfig)
				.DisposeWith(disposables);
		});

		#endregion
	}

	public override void AssignModel(MachineDeviceOutputsConfig model)
	{
		// Unlike a silent skip, a null model is rejected with ArgumentNullException.
		if (model == null) {throw new ArgumentNullException(nameof(model));}
		base.AssignModel(model);
		this.UpdateVmsWithConfig(this.Model);
	}

	private void UpdateVmsWithConfig(MachineDeviceOutputsConfig config)
	{
		if (config == null) {return;}
		this.CommandValidNetVm.Value = config.CommandValidNet.Value;
	}
}

#endregion
}
