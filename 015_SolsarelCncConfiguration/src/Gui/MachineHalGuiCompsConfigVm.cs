/*
 * Edits the collection of HAL GUI components and exposes each one as a child node in the
 * hierarchy. Each component config becomes a MachineHalGuiCompConfigVm in a DynamicData source
 * list. Adds, removes and clears rebuild Model and the displayed name with its count. A separate
 * subscription watches each child's ModelObject, so edits inside a component also rebuild Model.
 * SyncCompSourceList drops that child watcher, replaces the list in one batch and reconnects it,
 * and Dispose stops the watcher before disposing the children and the list.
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
	public class MachineHalGuiCompsConfigVm : MachineEditableVmBase<MachineHalGuiCompsConfig>, 
				IHierarchicalVm, IDisposable
	{
		#region Fields
		private bool disposed_ = false;
		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
		private IDisposable compsConfigSub_;
		/// <summary>
		/// This counter is only ever incremented, so numbers from deleted components are not
		/// reused, and new names can match names loaded from the model.
		/// </summary>
		private int indexCounter_ = 0;
		private string hierarchicalName_;
		private readonly SourceList<IHierarchicalVm> compsList_ = new SourceList<IHierarchicalVm>();
		private ReadOnlyObservableCollection<IHierarchicalVm> compsListRo_;
		private IHierarchicalVm selectedChild_;

		#endregion






		#region Constructors

		public MachineHalGuiCompsConfigVm(EditingVmCommonServices services) : base(services)
		{
			// Model
			Model = MachineHalGuiCompsConfig.GetDefaultConfig();

			// Sources
			SyncCompSourceList(Model.Components);
			HierarchicalName = Model?.ComponentConfigTitle + $" ({compsList_.Count})";


			// Wire up the list and propagate the conversion
			compsList_.Connect().ObserveOn(SchedulerProvider.Dispatcher).Bind(out compsListRo_).Subscribe(_ =>
			{
				var comps = new List<MachineHalGuiCompConfig>();
				foreach (var v in compsList_.Items)
				{
					// The cast relies on each item being a MachineHalGuiCompConfigVm, which holds
					// for items added by AddComponent and SyncCompSourceList.
					var comp = (MachineHalGuiCompConfigVm)v;
					comps.Add(comp.Model);
				}
				Model = new MachineHalGuiCompsConfig(comps);

				HierarchicalName = Model?.ComponentConfigTitle + $" ({compsList_.Count})";
			}).DisposeWith(cleanup_);


			// Wire up commands
			AddComponent = ReactiveCommand.Create(() =>
			{
				// Append a new component with a numbered default name
				var vm = new MachineHalGuiCompConfigVm(Services);
				// The post-increment gives "Gui Comp 0" first, then "Gui Comp 1". The pins come
				// from the new view model's default config.
				vm.AssignModel(new MachineHalGuiCompConfig(
                    $"Gui Comp {indexCounter_++}", vm.Model.Pins));
				compsList_.Add(vm);

			})
			.DisposeWith(cleanup_);

			var canExecute = this.WhenAnyValue(x => x.SelectedChild).Select(x => x != null).ObserveOn(SchedulerProvider.Dispatcher);
			DeleteComponent = ReactiveCommand.Create(() =>
			{
				compsList_.Remove(selectedChild_ as MachineHalGuiCompConfigVm);
			}, canExecute)
			.DisposeWith(cleanup_);
		}
		#endregion


		#region Methods
		public override void AssignModel(MachineHalGuiCompsConfig model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			SyncCompSourceList(model.Components);
			base.AssignModel(model);
		}

		private void SyncCompSourceList(IEnumerable<MachineHalGuiCompConfig> comps)
		{
			// The child watcher is disconnected while the list is replaced. Clear sits inside Edit
			// here, so the list subscription gets a single change set.
			DisconnectCompSub();
			compsList_.Edit(inner =>
			{
				inner.Clear();
				if (comps != null)
				{
					foreach (var v in comps)
					{
						var vm = new MachineHalGuiCompConfigVm(Services);
						vm.AssignModel(v);
						inner.Add(vm);
					}
				}
			});
			ConnectCompSub();
		}


		private void DisconnectCompSub()
		{
			if (compsConfigSub_ != null)
			{
				compsConfigSub_.Dispose();
			}
			compsConfigSub_ = null;
		}

		private void ConnectCompSub()
		{
			// By default, WhenValueChanged reports each item's current value on subscription and
			// then every later ModelObject change, including for items added afterward. Each
			// report rebuilds Model from all the children, with no dispatcher hop and no
			// HierarchicalName update.
			compsConfigSub_ = compsList_.Connect().WhenValueChanged(x => x.ModelObject).Subscribe(_ =>
			{
				var files = new List<MachineHalGuiCompConfig>();
				foreach (var v in compsList_.Items)
				{
					var child = (MachineHalGuiCompConfigVm)v;
					files.Add(child.Model);
				}
				Model = new MachineHalGuiCompsConfig(files);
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
					// Stopping the child watcher first means it does not run while the children
					// are being disposed.
					DisconnectCompSub();
					foreach (var v in compsList_.Items)
					{
						var disp = v as IDisposable;
						disp?.Dispose();
					}
					cleanup_.Dispose();
					compsList_.Dispose();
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
				return hierarchicalName_;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
			}
		}

		public ReadOnlyObservableCollection<IHierarchicalVm> Children
		{
			get
			{
				return compsListRo_;
			}
		}

		public IHierarchicalVm SelectedChild
		{
			get { return this.selectedChild_; }
			set { this.RaiseAndSetIfChanged(ref selectedChild_, value); }
		}
		#endregion

		public ReactiveCommand<Unit, Unit> AddComponent { get; private set; }
		public ReactiveCommand<Unit, Unit> DeleteComponent { get; private set; }
		#endregion
	}
}
