/*
 * Edits a MachineCoolantConfig through a single GPIO editor for the flood coolant output. When
 * that editor's Model changes, a new MachineCoolantConfig is built from it and, after a 500 ms
 * throttle, assigned to Model on the dispatcher. A second subscription passes each new Model to
 * UpdateVmsWithConfig.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration.Gui
{
	public class MachineCoolantConfigVm : MachineEditableVmBase<MachineCoolantConfig>, IHierarchicalVm, INotifyPropertyChanged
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
		#region Properties for VMs

		/// <summary>
		/// Created in the constructor and given the flood coolant sub-config on activation and in
		/// AssignModel.
		/// </summary>
		public MachineGpioConfigVm FloodCoolantGpioVm { get; private set; }

		#endregion

		#region Ctor

		public MachineCoolantConfigVm(EditingVmCommonServices services) :
			base(services)
		{
			// The default config is set before the GPIO editor exists; the editor gets its
			// sub-config only on activation or in AssignModel.
			Model = MachineCoolantConfig.GetDefaultConfig();
			FloodCoolantGpioVm = new MachineGpioConfigVm(Services);
			UpdateVmsWithConfig(Model);

			this.WhenActivated(disposables =>
			{
				UpdateVmsWithConfig(Model);

				// The GPIO editor is handed the current flood coolant config here, since nothing
				// else pushes Model into it.
				if (Model != null)
				{
					// Assign models for the vms that DON'T use the top-level properties.
					FloodCoolantGpioVm.AssignModel(Model.FloodCoolantOutput);
				}

				// Watch for Gpio updates
				this.WhenAnyValue(x => x.FloodCoolantGpioVm.Model,
					flood => new MachineCoolantConfig(flood))
					.Throttle(TimeSpan.FromMilliseconds(500))
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((config) =>
					{
						// A config is built for every value the editor's Model takes, including
						// null, so this check is what keeps Model from becoming null.
						if (config != null)
						{
							Model = config;
						}
					})
					.DisposeWith(disposables);

				// Watch for Model updates.
				this.WhenAnyValue(x => x.Model)
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((model) => UpdateVmsWithConfig(model))
					.DisposeWith(disposables);
			});
		}

		#endregion


		/// <summary>
		/// Unlike the BTINT editors, a null model throws ArgumentNullException instead of being
		/// ignored.
		/// </summary>
		public override void AssignModel(MachineCoolantConfig model)
		{
			if (model == null) { throw new ArgumentNullException(nameof(model)); }

			// The GPIO editor is updated before the base stores the model, so it already holds the
			// new sub-config.
			FloodCoolantGpioVm.AssignModel(model.FloodCoolantOutput);

			base.AssignModel(model);

			UpdateVmsWithConfig(Model);
		}

		private void UpdateVmsWithConfig(MachineCoolantConfig config)
		{
		}
	}
}
