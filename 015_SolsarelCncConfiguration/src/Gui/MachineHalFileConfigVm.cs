/*
 * Edits the HAL file configuration as a list of appended file entries, each a TitledValueVm held
 * in a DynamicData source list. A dispatcher-bound read-only view of that list feeds the UI, and
 * each change set on it rebuilds Model from the entries' Value strings. AddFile and DeleteFile
 * only change the source list, so they reach the model through that same rebuild, and AssignModel
 * refills the list before passing the model to the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
	public class MachineHalFileConfigVm : MachineEditableVmBase<MachineHalFileConfig>, 
			IHierarchicalVm, IDisposable
	{
		#region Fields
		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
		private readonly SourceList<TitledValueVm<string>> fileList_ = new SourceList<TitledValueVm<string>>();		
		private readonly ReadOnlyObservableCollection<TitledValueVm<string>> fileListRo_;
		private bool disposed_ = false;
		private IHierarchicalVm selectedChild_;
		#endregion






		#region Constructors

		public MachineHalFileConfigVm(EditingVmCommonServices services) : base(services)
		{
			// Model
			Model = MachineHalFileConfig.GetDefaultConfig();
			MainFileVm = new TitledValueVm<string>()
			{
				Title = Translator.Translate(Model.MainFile.Title),
				Value = Model.MainFile.Value,
			};

			// Initialize
			SyncAppendedSourceList(Model.AppendedFiles);

			// Wire up the list and propagate the conversion
			fileList_.Connect().ObserveOn(SchedulerProvider.Dispatcher).Bind(out fileListRo_).Subscribe(_ =>
			{
				// Runs on the dispatcher after Bind has applied the change set, so fileListRo_
				// already matches the source list. Only adds, removes and clears produce change
				// sets; editing an entry's Value alone does not rebuild the model.
				var files = new List<string>();
				foreach (var v in fileListRo_)
				{
					files.Add(v.Value);
				}
				// Entries with no Value yet, such as those just appended by AddFile, are passed
				// through as null.
				Model = new MachineHalFileConfig(files);
			}).DisposeWith(cleanup_);


			// Wire up commands
			AddFile = ReactiveCommand.Create(() =>
			{
				// Append an empty entry titled like the main file
				fileList_.Add(new TitledValueVm<string>()
				{
					Title = Translator.Translate(MainFileVm.Title),
				});
			})
			.DisposeWith(cleanup_);


			DeleteFile = ReactiveCommand.Create((TitledValueVm<string> file) =>
			{
				fileList_.Remove(file);
			})
			.DisposeWith(cleanup_);

		}
		#endregion






		#region Methods
		public override void AssignModel(MachineHalFileConfig model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			// The list is refilled before the base assignment, and its rebuild of Model arrives
			// through the dispatcher subscription.
			SyncAppendedSourceList(model.AppendedFiles);
			base.AssignModel(model);
		}


		private void SyncAppendedSourceList(IEnumerable<IniTitledProperty<string>> files)
		{
			// Clear emits its own change set before the Edit batch, so the subscriber can see an
			// empty list first and then the refilled one. A null sequence leaves the list empty.
			fileList_.Clear();
			fileList_.Edit(inner =>
			{
				if (files != null)
				{
					foreach (var v in files)
					{
						var vm = new TitledValueVm<string>()
						{
							Title = Translator.Translate(v.Title),
							Value = v.Value,
						};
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
			// The flag turns repeated Dispose calls into no-ops.
			if (!disposed_)
			{
				if (disposing)
				{
					// Disposing cleanup_ first ends the list subscription and the commands before
					// the source list they use is disposed.
					cleanup_.Dispose();
					fileList_.Dispose();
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
				return Model?.ComponentConfigTitle;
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


		public TitledValueVm<string> MainFileVm { get; private set; }
		public ReadOnlyObservableCollection<TitledValueVm<string>> Files => fileListRo_;
		public ReactiveCommand<Unit, Unit> AddFile { get; private set; }
		public ReactiveCommand<TitledValueVm<string>, Unit> DeleteFile { get; private set; }
		#endregion
	}
}
