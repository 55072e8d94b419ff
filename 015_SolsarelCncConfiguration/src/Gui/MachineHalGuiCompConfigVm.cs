/*
 * Edits one HAL GUI component, a name plus a list of pins, with each pin wrapped in its own
 * MachineHalGuiPinConfigVm. Model is replaced with a new config whenever the pin list changes
 * structurally or the user edits NameVm. While the view model is activated, every Model change is
 * pushed back into NameVm and announced as a HierarchicalName change. AssignModel rebuilds the pin
 * view models from the incoming model before passing it to the base class. Commands and the list
 * subscription live in cleanup_; the activation watchers live in the activation disposables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
	public class MachineHalGuiCompConfigVm : MachineEditableVmBase<MachineHalGuiCompConfig>,
		IHierarchicalVm, IDisposable
	{
		#region Fields
		private bool disposed_ = false;
		private CompositeDisposable cleanup_ = new CompositeDisposable();
		private readonly SourceList<MachineHalGuiPinConfigVm> pinList_ = new SourceList<MachineHalGuiPinConfigVm>();
		private ReadOnlyObservableCollection<MachineHalGuiPinConfigVm> pinListRo_;
		private IHierarchicalVm selectedChild_;
		#endregion






		#region Constructors

		public MachineHalGuiCompConfigVm(EditingVmCommonServices services) : base(services)
		{
			// Model
			Model = MachineHalGuiCompConfig.GetDefaultConfig();
			NameVm = new TitledValueVm<string>()
			{
				Title = Translator.Translate(Model.Name.Title),
			};

			// Sources
			SyncPinSourceList(Model.Pins);


			// Wire up the list and propagate the conversion
			pinList_.Connect().ObserveOn(SchedulerProvider.Dispatcher).Bind(out pinListRo_).Subscribe(_ =>
			{
				// Builds from the source list's items and the current NameVm text. Edits made
				// inside a pin view model do not fire this; only adds, removes and clears do.
				var pins = new List<MachineHalGuiPinConfig>();
				foreach (var v in pinList_.Items)
				{
					pins.Add(v.Model);
				}
				Model = new MachineHalGuiCompConfig(NameVm.Value, pins);
			}).DisposeWith(cleanup_);


			// Wire up commands
			AddPin = ReactiveCommand.Create(() =>
			{
				// Append a new pin with default settings
				pinList_.Add(new MachineHalGuiPinConfigVm(Services));
			})
			.DisposeWith(cleanup_);


			DeletePin = ReactiveCommand.Create((MachineHalGuiPinConfigVm pin) =>
			{
				pinList_.Remove(pin);
			})
			.DisposeWith(cleanup_);

			// Update UI name
			UpdateVmsFromConfig(Model);


			// Handle activation things
			this.WhenActivated(disposables =>
			{
				// Refresh the vms from the current model
				UpdateVmsFromConfig(Model);

				// Watch the name vm for input and update the model when the vm changes
				this.WatchVmValue(SchedulerProvider, x => x.NameVm.Value, (string name) =>
				{
					// Ends the round trip: setting Model below makes the Model watcher write the
					// same name back into NameVm, and this check stops it there.
					if (name == Model.Name.Value)
					{
						return;
					}

					Model = new MachineHalGuiCompConfig(name, Model.Pins);
				}
				, disposables);

				// Watch model and propagate to vm
				this.WhenAnyValue(x => x.Model).ObserveOn(SchedulerProvider.Dispatcher).Subscribe(model =>
				{
					UpdateVmsFromConfig(model);
				}).DisposeWith(disposables);

			});
		}
		#endregion


		#region Methods
		public override void AssignModel(MachineHalGuiCompConfig model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			SyncPinSourceList(model.Pins);

			base.AssignModel(model);

			UpdateVmsFromConfig(Model);
		}

		private void UpdateVmsFromConfig(MachineHalGuiCompConfig config)
		{
			if (config != null)
			{
				NameVm.Value = config.Name.Value;
				// HierarchicalName reads NameVm.Value and has no setter of its own, so its change
				// has to be raised here.
				this.RaisePropertyChanged(nameof(HierarchicalName));
			}
		}

		private void SyncPinSourceList(IEnumerable<MachineHalGuiPinConfig> pins)
		{
			// Clear fires a separate change set before the Edit batch. Each incoming pin then gets
			// a fresh view model, seeded through AssignModel.
			pinList_.Clear();
			pinList_.Edit(inner =>
			{
				if (pins != null)
				{
					foreach (var v in pins)
					{
						var vm = new MachineHalGuiPinConfigVm(Services);
						vm.AssignModel(v);
						inner.Add(vm);
					}
				}
			});
		}


		#region IDisposable interface
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed_)
			{
				if (disposing)
				{
					// cleanup_ goes first so the list subscription stops before pinList_ is
					// disposed; the activation subscriptions are not held here.
					cleanup_.Dispose();
					pinList_.Dispose();
				}
				disposed_ = true;
			}
		}
		#endregion
		#endregion





		#region Properties

		#region IHierarchicalVm members

		public string HierarchicalName
		{
			get
			{
				return NameVm.Value;
			}
		}

		public ReadOnlyObservableCollection<IHierarchicalVm> Children
		{
			get
			{
				return null;
			}
		}

		public IHierarchicalVm SelectedChild
		{
			get { return this.selectedChild_; }
			set { this.RaiseAndSetIfChanged(ref selectedChild_, value); }
		}
		#endregion


		public TitledValueVm<string> NameVm { get; private set; }
		public ReadOnlyObservableCollection<MachineHalGuiPinConfigVm> Pins => pinListRo_;
		public ReactiveCommand<Unit, Unit> AddPin { get; private set; }
		public ReactiveCommand<MachineHalGuiPinConfigVm, Unit> DeletePin { get; private set; }
		#endregion
	}
}
