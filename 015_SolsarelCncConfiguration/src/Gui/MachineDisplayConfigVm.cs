/*
 * Edits display settings (cycle time, minimum and maximum feed, and splash screen path) and shows
 * the display name. Numeric fields are range-limited text boxes that share one number format. On
 * activation, each watcher rebuilds the immutable MachineDisplayConfig when its field differs from
 * the model, using a tolerance for doubles. A Model subscription then pushes the new model back
 * into every field on the dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core;
using Solsarel.Core.Gui;

using ReactiveUI;


namespace Solsarel.Cnc.Configuration.Gui
{
#region class MachineDisplayConfigVm

public class MachineDisplayConfigVm : MachineEditableVmBase<MachineDisplayConfig>, IHierarchicalVm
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

	public TitledValueVm<string> DisplayNameVm {get; private set;}
	public TitledDoubleTextBoxVm CycleTimeVm {get; private set;}
	public TitledDoubleTextBoxVm MinFeedVm {get; private set;}
	public TitledDoubleTextBoxVm MaxFeedVm {get; private set;}
	public TitledValueVm<string> SplashScreenPathVm {get; private set;}


	public MachineDisplayConfigVm(EditingVmCommonServices services) : base(services)
	{
		this.Model = MachineDisplayConfig.GetDefaultConfig();

		// The display name is the only field given its value here. The MachineDisplayConfig
		// constructor takes no display argument and no watcher reads this field, so edits to it
		// never reach the model.
		this.DisplayNameVm = new TitledValueVm<string>{Title = this.Translator.Translate(this.Model.Display.Title),
		                                               Value = this.Model.Display.Value};
		// Cycle time accepts any value from 0 up to double.MaxValue.
		this.CycleTimeVm = new TitledDoubleTextBoxVm(this.Translator.Translate(this.Model.CycleTime.Title),
		                                             this.SchedulerProvider,
		                                             this.Translator, 0, double.MaxValue);
		// In .NET custom format "0.0###########", there is at least one integer digit and one
		// decimal digit, with up to twelve decimals; 2 shows as "2.0" and 0.125 as "0.125".
		this.CycleTimeVm.SetValueFormat("0.0###########", 12);
		// Minimum feed is limited to 0 through 0.99, so it stays below the maximum feed range.
		this.MinFeedVm = new TitledDoubleTextBoxVm(this.Translator.Translate(this.Model.MinFeed.Title),
		                                             this.SchedulerProvider,
		                                             this.Translator, 0, 0.99);
		this.MinFeedVm.SetValueFormat("0.0###########", 12);
		// Maximum feed is limited to 1 through 2.
		this.MaxFeedVm = new TitledDoubleTextBoxVm(this.Translator.Translate(this.Model.MaxFeed.Title),
		                                             this.SchedulerProvider,
		                                             this.Translator, 1, 2);
		this.MaxFeedVm.SetValueFormat("0.0###########", 12);
		this.SplashScreenPathVm = new TitledValueVm<string>{Title = this.Translator.Translate(this.Model.SplashScreenPath.Title)};

		#region ViewModel creation — MachineDisplayConfigVm

		this.WhenActivated(disposables =>
		{
			this.UpdateVmsWithConfig(this.Model);

			// The watchers read UserInput.Value, the parsed number, rather than the raw text. The
			// doubles are compared within DISPLAY_SCALED_VARIANCE, so a change smaller than that
			// tolerance keeps the current model.
			this.WatchVmValue(this.SchedulerProvider, x => x.CycleTimeVm.UserInput.Value, (double cycle) =>
			{
				if (cycle.IsEqual(this.Model.CycleTime.Value, MachineDisplayConfig.DISPLAY_SCALED_VARIANCE)) {return;}
				this.Model = new MachineDisplayConfig(cycle,
				                                      this.Model.MinFeed.Value,
				                                      this.Model.MaxFeed.Value,
				                                      this.Model.SplashScreenPath.Value);
			}, disposables, 250);
			this.WatchVmValue(this.SchedulerProvider, x => x.MinFeedVm.UserInput.Value, (double minfeed) =>
			{
				if (minfeed.IsEqual(this.Model.MinFeed.Value, MachineDisplayConfig.DISPLAY_SCALED_VARIANCE)) {return;}
				this.Model = new MachineDisplayConfig(this.Model.CycleTime.Value,
				                                      minfeed,
				                                      this.Model.MaxFeed.Value,
				                                      this.Model.SplashScreenPath.Value);
			}, disposables, 250);
			this.WatchVmValue(this.SchedulerProvider, x => x.MaxFeedVm.UserInput.Value, (double maxfeed) =>
			{
				if (maxfeed.IsEqual(this.Model.MaxFeed.Value, MachineDisplayConfig.DISPLAY_SCALED_VARIANCE)) {return;}
				this.Model = new MachineDisplayConfig(this.Model.CycleTime.Value,
				                                      this.Model.MinFeed.Value,
				                                      maxfeed,
				                                      this.Model.SplashScreenPath.Value);
			}, disposables, 250);
			this.WatchVmValue(this.SchedulerProvider, x => x.SplashScreenPathVm.Value, (string splash) =>
			{
				// The path is trimmed before comparison and storage, so added surrounding spaces
				// alone do not create a new model.
				var asp = splash.Trim();
				if (asp == this.Model.SplashScreenPath.Value) {return;}
				this.Model = new MachineDisplayConfig(this.Model.CycleTime.Value,
				                                      this.Model.MinFeed.Value,
				                                      this.Model.MaxFeed.Value,
				                                      asp);
			}, disposables, 250);

			// Every replacement of Model, whether from a watcher or from AssignModel, is written
			// back into the fields here on the dispatcher.
			this.WhenAnyValue(x => x.Model)
				.ObserveOn(this.SchedulerProvider.Dispatcher)
				.Subscribe((MachineDisplayConfig model) => {this.UpdateVmsWithConfig(model);})
				.DisposeWith(disposables);
		});

		#endregion
	}

	public override void AssignModel(MachineDisplayConfig model)
	{
		// A null model throws. After the base stores the model, the fields are refreshed directly,
		// even when the view is not active.
		if (model == null) {throw new ArgumentNullException(nameof(model));}
		base.AssignModel(model);
		this.UpdateVmsWithConfig(this.Model);
	}

	private void UpdateVmsWithConfig(MachineDisplayConfig config)
	{
		if (config != null)
		{
			this.DisplayNameVm.Value = config.Display.Value;
			// Numeric fields go through SetValue instead of a Value property.
			this.CycleTimeVm.SetValue(config.CycleTime.Value);
			this.MinFeedVm.SetValue(config.MinFeed.Value);
			this.MaxFeedVm.SetValue(config.MaxFeed.Value);
			this.SplashScreenPathVm.Value = config.SplashScreenPath.Value;
		}
	}
}

#endregion
}
