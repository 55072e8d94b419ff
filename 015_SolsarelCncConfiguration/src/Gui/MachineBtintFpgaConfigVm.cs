/*
 * Edits a MachineBtintFpgaConfig whose only editable field is the minimum THC voltage, shown in
 * one double text box. It follows the same pattern as the full config editor: each change replaces
 * Model with a new config, and a subscription on Model writes the value back to the box on the
 * dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration.Gui
{
	public class MachineBtintFpgaConfigVm : MachineEditableVmBase<MachineBtintFpgaConfig>, IHierarchicalVm, INotifyPropertyChanged
	{
		#region IHierarchicalVm

		/// <summary>
		/// Null when no Model is assigned; otherwise the config's title names this node in the
		/// hierarchy.
		/// </summary>
		public string HierarchicalName => Model?.ComponentConfigTitle;
		// Next line is required, even if just return null
		public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

		private IHierarchicalVm selectedChild_;
		public IHierarchicalVm SelectedChild
		{
			get => selectedChild_;
			set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
		}

		#endregion

		/// <summary>
		/// Created in CreateVms with the range 0 to Double.MaxValue; its UserInput value drives
		/// Model.
		/// </summary>
		public TitledDoubleTextBoxVm ThcMinVoltageVm { get; private set; }


		#region Ctor

		public MachineBtintFpgaConfigVm(EditingVmCommonServices services) :
			base(services)
		{
			// The default config must exist before CreateVms, which reads the field title from
			// Model.
			Model = MachineBtintFpgaConfig.GetDefaultConfig();
			CreateVms();
			UpdateVmsFromConfig(Model);

			// Subscriptions added to disposables end on deactivation and are set up again on the
			// next activation.
			this.WhenActivated(disposables =>
			{
				UpdateVmsFromConfig(Model);
				
				// Watch top-level UI elements.

				this.WatchVmValue(SchedulerProvider, x => x.ThcMinVoltageVm.UserInput.Value, (thcminvolt) =>
				{
					// An input matching the current value under IsEqual with BTINT_SCALED_VAR
					// returns early, leaving Model unchanged.
					if (thcminvolt.IsEqual(Model.ThcMinVoltage.Value, MachineBtintConfig.BTINT_SCALED_VAR)) { return; }
					// The config has one field, so the new one is built from the input alone with
					// nothing carried over.
					Model = new MachineBtintFpgaConfig(thcMinVolt: thcminvolt);
				}, disposables, 250);

				// Watch for Model updates.
				this.WhenAnyValue(x => x.Model)
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((model) => UpdateVmsFromConfig(model))
					.DisposeWith(disposables);

			});
		}

		private void CreateVms()
		{
			ThcMinVoltageVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.ThcMinVoltage.Title), SchedulerProvider, Translator, 0, Double.MaxValue);
			// we'll provide better control by different format spec override which is still based on Value
			ThcMinVoltageVm.SetValueFormat("0.0###########", 12);
		}

		/// <summary>
		/// A null model is ignored. Otherwise the base stores it and the box is refreshed from the
		/// stored Model.
		/// </summary>
		public override void AssignModel(MachineBtintFpgaConfig model)
		{
			if (model != null)
			{
				base.AssignModel(model);

				UpdateVmsFromConfig(Model);
			}
		}

		/// <summary>
		/// A null config leaves the box showing its previous value.
		/// </summary>
		private void UpdateVmsFromConfig(MachineBtintFpgaConfig config)
		{
			if (config != null)
			{
				ThcMinVoltageVm.SetValue(config.ThcMinVoltage.Value);
			}
		}

		#endregion
	}
}
