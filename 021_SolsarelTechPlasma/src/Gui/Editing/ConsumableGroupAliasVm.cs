/*
 * Edits a consumable group alias through bindable grid properties and keeps an immutable
 * ConsumableGroupAlias model in step with them. UpdateVms copies the model's values into the
 * view-model properties, once at construction and again on each AssignModel. Watchers on the Id,
 * name, aliased group and finalized properties each build a new alias. The new alias copies every
 * other field from the current Model and swaps in the edited one. Cut time is held in milliseconds
 * on the model but shown in seconds. The watcher subscriptions are collected in one
 * CompositeDisposable that Dispose releases.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class ConsumableGroupAliasVm : PlasmaTechEditableVmBase<ConsumableGroupAlias>, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose so that repeated calls do nothing.
        /// </summary>
        private bool disposed_;

        /// <summary>
        /// Collects the watcher subscriptions made in the constructor so they can be released
        /// together.
        /// </summary>
        private readonly CompositeDisposable cleanup_;

        /// <summary>
        /// Column titles shared by the grid bindings below.
        /// </summary>
        const string AliasedGroupTitle = "Aliased Group";
        const string PierceCountTitle = "Pierce Count";
        const string CutTimeTitle = "Cut Time (s)";

        private int idVm_;

        [GridBinding("Id", nameof(IdVm), true)]
        public int IdVm
        {
            get => idVm_;
            private set => this.RaiseAndSetIfChanged(ref idVm_, value);
        }

        private string nameVm_;

        [GridBinding("Name", nameof(NameVm))]
        public string NameVm
        {
            get => nameVm_;
            set => this.RaiseAndSetIfChanged(ref nameVm_, value);
        }

        /// <summary>
        /// Binds the column to the child box's DisplayValue rather than to the box itself.
        /// </summary>
        [GridBinding(CutTimeTitle, nameof(CutTimeVm) + ".DisplayValue")]
        public DoubleTextBoxVm CutTimeVm { get; }

        [GridBinding(PierceCountTitle, nameof(PierceCountVm) + ".DisplayValue")]
        public IntInputTextBoxVm PierceCountVm { get; }

        private bool finalizedVm_;

        [GridBinding("Finalized", nameof(FinalizedVm))]
        public bool FinalizedVm
        {
            get => finalizedVm_;
            set => this.RaiseAndSetIfChanged(ref finalizedVm_, value);
        }

        private ConsumableGroup aliasedGroupVm_;

        /// <summary>
        /// Shown as a combo box column whose choices are named by AvailableGroups.
        /// </summary>
        [GridBinding(AliasedGroupTitle, nameof(AliasedGroupVm), false, GridBindingColumnType.ComboBox, "AvailableGroups")]
        public ConsumableGroup AliasedGroupVm
        {
            get => aliasedGroupVm_;
            set => this.RaiseAndSetIfChanged(ref aliasedGroupVm_, value);
        }

        public ConsumableGroupAliasVm(PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            cleanup_ = new CompositeDisposable();
            // The child text boxes get a lower bound of zero and are activated right away, during
            // construction.
            CutTimeVm = new DoubleTextBoxVm(SchedulerProvider, Translator) { MinValue = 0d };
            CutTimeVm.Activator.Activate();

            PierceCountVm = new IntInputTextBoxVm(SchedulerProvider, Translator) { MinValue = 0 };
            PierceCountVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, x => x.IdVm, id =>
            {
                // Skips the rebuild when the value already matches the model, as happens when
                // UpdateVms pushes model values back into these properties.
                if (id == Model.Id)
                    return;

                Model = new ConsumableGroupAlias(id, Model.Revision, Model.Name, Model.Uuid, Model.Finalized, Model.PierceCount, Model.CutTimeMs, Model.AliasedGroup);
            }, cleanup_, 250d);

            this.WatchVmValue(SchedulerProvider, x => x.NameVm, name =>
            {
                if (name == Model.Name)
                    return;

                // A null name keeps the current name.
                Model = new ConsumableGroupAlias(Model.Id, Model.Revision, name ?? Model.Name, Model.Uuid, Model.Finalized, Model.PierceCount, Model.CutTimeMs, Model.AliasedGroup);
            }, cleanup_, 250d);

            this.WatchVmValue(SchedulerProvider, x => x.AliasedGroupVm, ag =>
            {
                if (ag == Model.AliasedGroup)
                    return;

                // A null group likewise keeps the current aliased group, so the alias cannot be
                // cleared through this property.
                Model = new ConsumableGroupAlias(Model.Id, Model.Revision, Model.Name, Model.Uuid, Model.Finalized, Model.PierceCount, Model.CutTimeMs, ag ?? Model.AliasedGroup);
            }, cleanup_, 250d);

            this.WatchVmValue(SchedulerProvider, x => x.FinalizedVm, finalized =>
            {
                if (finalized == Model.Finalized)
                    return;

                Model = new ConsumableGroupAlias(Model.Id, Model.Revision, Model.Name, Model.Uuid, finalized, Model.PierceCount, Model.CutTimeMs, Model.AliasedGroup);
            }, cleanup_, 250d);

            // Runs after the watchers are set up.
            UpdateVms(Model);
        }

        public override void AssignModel(ConsumableGroupAlias model)
        {
            // Assigning null is refused here, while UpdateVms on its own skips a null model.
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            base.AssignModel(model);
            UpdateVms(model);
        }

        void UpdateVms(ConsumableGroupAlias model)
        {
            if (model != null)
            {
                IdVm = model.Id;
                NameVm = model.Name;
                AliasedGroupVm = model.AliasedGroup;
                PierceCountVm.SetValue(model.PierceCount);
                // The model holds milliseconds and the box shows seconds, so 1500 ms appears as
                // 1.5.
                CutTimeVm.SetValue(model.CutTimeMs / 1000d);
                FinalizedVm = model.Finalized;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    // Managed resources are released only when called from Dispose, not from a
                    // finalizer.
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }

    }
}
