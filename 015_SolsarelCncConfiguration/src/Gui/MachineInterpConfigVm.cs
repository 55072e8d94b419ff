/*
 * Edits an interpreter configuration that has four scalar fields and a list of remap entries, each
 * with its own view model. The remap view models live in a SourceList, and any change to that list
 * rebuilds Model from the current field values and every remap's Model. While the view is active,
 * the scalar field watchers replace Model and keep the existing remap list. A Model subscription
 * writes the scalar fields back. AssignModel rebuilds the remap view models from the new model
 * before the base assignment. The object owns the remap view models and its subscriptions and
 * commands, and it releases them in Dispose.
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
    public class MachineInterpConfigVm : MachineEditableVmBase<MachineInterpConfig>, IHierarchicalVm, IDisposable
    {
        private bool disposed_;

        private IHierarchicalVm selectedChild_;
		/// <summary>
		/// A read-only view bound from remapList_ on the dispatcher, exposed as Remaps for the UI.
		/// </summary>
		private readonly ReadOnlyObservableCollection<MachineRemapConfigVm> remapListRo_;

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
            get
            {
                return selectedChild_;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref selectedChild_, value);
            }
        }

        public TitledValueVm<string> ParameterFileVm { get; private set; }
        public TitledValueVm<string> SubroutinePathVm { get; private set; }
        public TitledIntTextBoxVm FeaturesVm { get; private set; }
        public TitledValueVm<string> AbortCommandVm { get; private set; }
        public ReadOnlyObservableCollection<MachineRemapConfigVm> Remaps { get { return remapListRo_; } }
        public ReactiveCommand<Unit, Unit> AddRemap { get; private set; }
        public ReactiveCommand<MachineRemapConfigVm, Unit> DeleteRemap { get; private set; }

		/// <summary>
		/// These subscriptions and commands last for the object's whole lifetime, unlike the
		/// activation disposables, and are released only in Dispose.
		/// </summary>
		private CompositeDisposable cleanup_ = new CompositeDisposable();
		private readonly SourceList<MachineRemapConfigVm> remapList_ = new SourceList<MachineRemapConfigVm>();

        public MachineInterpConfigVm(EditingVmCommonServices services) : base(services)
        {
            Model = MachineInterpConfig.GetDefaultConfig();

            ParameterFileVm = new TitledValueVm<string> { Title = Translator.Translate(Model.ParameterFile.Title) };
            SubroutinePathVm = new TitledValueVm<string> { Title = Translator.Translate(Model.SubroutinePath.Title)};
			// Features is edited through a text box view model that accepts the full int range.
			// Its parsed value is read from UserInput.Value.
			FeaturesVm = new TitledIntTextBoxVm(Translator.Translate(Model.Features.Title), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
            AbortCommandVm = new TitledValueVm<string> { Title = Translator.Translate(Model.AbortCommand.Title) };

			// The remap view models are filled from the default config before the list
			// subscription below is set up.
			SyncRemapSourceList(Model.Remaps);

			// Every list change, whether an add, a remove, a clear or a bulk edit, leads to a new
			// Model on the dispatcher.
			remapList_.Connect()
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Bind(out remapListRo_)
				.Subscribe(_ => 
				{ 
					// The remap list is collected in the current order of the source list, taking
					// each entry's Model.
					var remaps = new List<MachineRemapConfig>();
					
					foreach (var item in remapList_.Items)
					{
						remaps.Add(item.Model);
					}

					// The scalar values come from the field view models, not from Model, so the
					// new config reflects what the user currently sees.
					Model = new MachineInterpConfig(FeaturesVm.UserInput.Value, ParameterFileVm.Value, SubroutinePathVm.Value, remaps, AbortCommandVm.Value);
				})
				.DisposeWith(cleanup_);

			// A new remap view model is added with its default model. The list subscription then
			// adds the new entry to Model.
			AddRemap = ReactiveCommand.Create(() => remapList_.Add(new MachineRemapConfigVm(Services))).DisposeWith(cleanup_);
			// Removing an entry goes through the same list subscription, which rebuilds Model
			// without that remap.
			DeleteRemap = ReactiveCommand.Create<MachineRemapConfigVm>(remap => remapList_.Remove(remap)).DisposeWith(cleanup_);

			// The fields are filled once at construction, outside activation, so they hold values
			// even before the view is first activated.
			UpdateVmsFromConfig(Model);

            this.WhenActivated(disposables =>
            {
                UpdateVmsFromConfig(Model);

                this.WatchVmValue(SchedulerProvider, x => x.ParameterFileVm.Value, parfile =>
                {
                    if (parfile == Model.ParameterFile.Value)
                    {
                        return;
                    }

                    // The scalar watchers reuse Model.Remaps, so editing a field never resets the
                    // remap list.
                    Model = new MachineInterpConfig(Model.Features.Value, parfile, Model.SubroutinePath.Value, Model.Remaps, Model.AbortCommand.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.SubroutinePathVm.Value, subpath =>
                {
                    if (subpath == Model.SubroutinePath.Value)
                    {
                        return;
                    }

                    Model = new MachineInterpConfig(Model.Features.Value, Model.ParameterFile.Value, subpath, Model.Remaps, Model.AbortCommand.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.AbortCommandVm.Value, abortcmd =>
                {
                    if (abortcmd == Model.AbortCommand.Value)
                    {
                        return;
                    }

                    Model = new MachineInterpConfig(Model.Features.Value, Model.ParameterFile.Value, Model.SubroutinePath.Value, Model.Remaps, abortcmd);
                }, disposables);

				// The watcher follows the parsed Features value, not the raw text.
				this.WatchVmValue(SchedulerProvider, x => x.FeaturesVm.UserInput.Value, features =>
				{
					if (features == Model.Features.Value)
					{
						return;
					}

					Model = new MachineInterpConfig(features, Model.ParameterFile.Value, Model.SubroutinePath.Value, Model.Remaps, Model.AbortCommand.Value);
				}, disposables);

                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model => { UpdateVmsFromConfig(model); })
                    .DisposeWith(disposables);
            });
        }

        public override void AssignModel(MachineInterpConfig model)
        {
            if(model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

			// The remap view models are rebuilt from the incoming model before the base
			// assignment. The list subscription may then produce its own Model from the fields.
			SyncRemapSourceList(model.Remaps);

			base.AssignModel(model);

            UpdateVmsFromConfig(Model);
        }

		private void UpdateVmsFromConfig(MachineInterpConfig config)
		{
			if (config != null)
			{
				ParameterFileVm.Value = config.ParameterFile.Value;
				SubroutinePathVm.Value = config.SubroutinePath.Value;
				// SetValue is used for Features instead of assigning Value, so the text box view
				// model updates its input state.
				FeaturesVm.SetValue(config.Features.Value);
                AbortCommandVm.Value = config.AbortCommand.Value;
			}
		}

		private void SyncRemapSourceList(IEnumerable<MachineRemapConfig> remaps)
		{
			// The list is cleared in its own step, before the bulk edit below. A null remap
			// sequence therefore leaves the list empty.
			remapList_.Clear();

			// All remaps are added in one Edit call, so subscribers see them as a single change
			// set.
			remapList_.Edit(inner => 
			{
				if (remaps != null)
				{
					foreach (var remap in remaps)
					{
						var vm = new MachineRemapConfigVm(Services);
						// Each remap gets its own view model, which is given its model before it
						// joins the list.
						vm.AssignModel(remap);

						inner.Add(vm);
					}
				}
			});
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Standard dispose pattern. The disposed_ flag makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed_)
			{
				if (disposing)
				{
					// The remap view models are disposed first when they implement IDisposable,
					// and then the subscriptions and the source list.
					foreach (var item in remapList_.Items)
					{
						var disposable = item as IDisposable;

						if(disposable != null)
						{
							disposable.Dispose();
						}
					}

					cleanup_.Dispose();
					remapList_.Dispose();
				}

				disposed_ = true;
			}
		}
    }
}
