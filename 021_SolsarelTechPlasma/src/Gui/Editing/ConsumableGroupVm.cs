/*
 * Edits a consumable group's Id and name and keeps an immutable ConsumableGroup model in step with
 * them. UpdateVms fills both properties from the model before the watchers are attached, and again
 * on each AssignModel. When either property changes, its watcher builds a new group that keeps the
 * revision and member list of the current Model.
 */
using System;
using System.Reactive.Disposables;

using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class ConsumableGroupVm : PlasmaTechEditableVmBase<ConsumableGroup>, IDisposable
    {
        private bool disposed_;

        private readonly CompositeDisposable cleanup_;

        private int idVm_;

        [GridBinding("Id", nameof(IdVm), true)]
        public int IdVm
        {
            get => idVm_;
            // Unlike the other editors, this setter is public, so code outside the class can
            // change the Id and trigger the Id watcher.
            set => this.RaiseAndSetIfChanged(ref idVm_, value);
        }

        private string nameVm_;

        [GridBinding("Name", nameof(NameVm))]
        public string NameVm
        {
            get => nameVm_;
            set => this.RaiseAndSetIfChanged(ref nameVm_, value);
        }

        public ConsumableGroupVm(PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            cleanup_ = new CompositeDisposable();

            UpdateVms(Model);

            this.WatchVmValue(SchedulerProvider, x => x.IdVm, id => {
                // Equal values return early, so model values pushed in through UpdateVms cause no
                // rebuild.
                if (id == Model.Id)
                    return;

                Model = new ConsumableGroup(id, Model.Revision, Model.Name, Model.GroupMembers);
            }, cleanup_, 250d);

            this.WatchVmValue(SchedulerProvider, x => x.NameVm, (string name) => {
                if (name == Model.Name)
                    return;

                // A null name keeps the existing name.
                Model = new ConsumableGroup(Model.Id, Model.Revision, name ?? Model.Name, Model.GroupMembers);
            }, cleanup_, 250d);
        }

        public override void AssignModel(ConsumableGroup model)
        {
            // AssignModel rejects null, while UpdateVms ignores it.
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            base.AssignModel(model);
            UpdateVms(model);
        }

        void UpdateVms(ConsumableGroup model)
        {
            if (model != null)
            {
                IdVm = model.Id;
                NameVm = model.Name;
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
                    // Releases the watcher subscriptions, and disposed_ makes any later call a
                    // no-op.
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
