using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
	public class MachineHalEstopConfigVm : MachineEditableVmBase<MachineHalEstopConfig>, IHierarchicalVm
	{

		#region Fields
		private IHierarchicalVm selectedChild_;
		#endregion





		#region Constructors		
		public MachineHalEstopConfigVm(EditingVmCommonServices services) : base(services)
		{
			// Model
			Model = MachineHalEstopConfig.GetDefaultConfig();

			// Parameters
			RemoteTimeoutVm = new TitledDoubleTextBoxVm(
				Translator.Translate(Model.RemoteTimeout.Title), 
				SchedulerProvider, Translator, 0.0, double.MaxValue);
			// Shows at least one decimal and up to twelve, so 2 displays as "2.0" and 0.000125
			// keeps all its digits.
			RemoteTimeoutVm.SetValueFormat("0.0###########", 12);

			// Estops
			RemoteEstopVm = new OptionalEditableVm<MachineGpioConfig>(
				SchedulerProvider, Translator, new MachineGpioConfigVm(Services), "Remote Estop Input");

			RedundantEstopVm = new OptionalEditableVm<MachineGpioConfig>(
				SchedulerProvider, Translator, new MachineGpioConfigVm(Services), "Redundant Estop Input");

			// Activation
			this.WhenActivated(disposables =>
			{
				// Create initial vm state
				UpdateVmsFromConfig(Model);

				// Child nodes
				RemoteEstopVm.AssignModel(Model.RemoteEstop);
				// Children get the model's values only on activation; the constructor gives them
				// fresh default editors.
				RedundantEstopVm.AssignModel(Model.RedundantEstop);

				// Watch the vm for input and update the model when the vm changes
				this.WatchVmValue(SchedulerProvider, x => x.RemoteTimeoutVm.UserInput.Value, 
					(double timeout) =>
				{
					// We are setting rather than comparing to so NaN is OK
					if (timeout.IsEqual(Model.RemoteTimeout.Value, RemoteTimeoutVm.ScaledVariance))
					{
						// Values within the control's scaled variance count as unchanged, which
						// stops a set-then-echo loop.
						return;
					}

					// The config is rebuilt rather than mutated; both estop inputs are carried
					// over from the current model unchanged.
					Model = new MachineHalEstopConfig(timeout, Model.RemoteEstop, Model.RedundantEstop);
				}
				, disposables);


				// Watch child nodes
				this.WatchVmValue(SchedulerProvider, x => x.RemoteEstopVm.Model,
					(MachineGpioConfig estop) =>
				{
					// A null from an optional editor is ignored, so clearing an estop here never
					// removes it from the model.
					if (estop == null || estop == Model.RemoteEstop)
					{
						return;
					}

					// Note we have to pull the timeout from the model because it 
					// might not have been populated into the control yet
					Model = new MachineHalEstopConfig(Model.RemoteTimeout.Value, estop, Model.RedundantEstop);
				}
				, disposables);


				// Watch child nodes
				this.WatchVmValue(SchedulerProvider, x => x.RedundantEstopVm.Model,
					(MachineGpioConfig estop) =>
				{
					if (estop == null || estop == Model.RedundantEstop)
					{
						return;
					}

					// Note we have to pull the timeout from the model because it 
					// might not have been populated into the control yet
					Model = new MachineHalEstopConfig(Model.RemoteTimeout.Value, Model.RemoteEstop, estop);
				}
				, disposables);
			});
		}		
		#endregion







		#region Methods
		private void UpdateVmsFromConfig(MachineHalEstopConfig config)
		{
			if (config != null)
			{				
				RemoteTimeoutVm.SetValue(config.RemoteTimeout.Value);
			}
		}
		#endregion





		#region Properties

		public string HierarchicalName  
		{
			get
			{
				return Model?.ComponentConfigTitle;
			}
		}

		public ReadOnlyObservableCollection<IHierarchicalVm> Children  
		{
			get
			{
				// Leaf node in the tree: it has no child view models.
				return null;
			}
		}
		
		public IHierarchicalVm SelectedChild
		{
			get { return this.selectedChild_; }
			set { this.RaiseAndSetIfChanged(ref selectedChild_, value); }
		}

		public TitledDoubleTextBoxVm RemoteTimeoutVm { get; private set; }
		public OptionalEditableVm<MachineGpioConfig> RemoteEstopVm { get; private set; }		
		public OptionalEditableVm<MachineGpioConfig> RedundantEstopVm { get; private set; }
		#endregion




		#region Model Overrides
		public override void AssignModel(MachineHalEstopConfig model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			// Update child nodes
			RemoteEstopVm.AssignModel(model.RemoteEstop);
			// Children are updated before the base assignment so their model watchers see values
			// already equal to the new config and return early.
			RedundantEstopVm.AssignModel(model.RedundantEstop);

			// Then assign our model
			base.AssignModel(model);
			// Reads back Model after the base call, so the timeout box shows whatever the base
			// actually stored.
			UpdateVmsFromConfig(Model);
		}
		#endregion
	}
}
