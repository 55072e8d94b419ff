/*
 * Edits a consumable's Id, name, manufacturer, part type and part number, mirroring an immutable
 * Consumable model. UpdateVms copies all five values from the model into the bindable properties.
 * It does so first before the watchers exist, then on every AssignModel. Each property has a
 * watcher that, on a change, replaces Model with a new Consumable that differs only in that field
 * and keeps the revision. The text watchers ignore null values, so a field cannot be set to null
 * through them. The watcher subscriptions are held in cleanup_ and released by Dispose.
 */
using System;
using System.Reactive.Disposables;

using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class ConsumableVm : PlasmaTechEditableVmBase<Consumable>, IDisposable
    {
        /// <summary>
        /// Guards Dispose so that only the first call releases cleanup_.
        /// </summary>
        private bool disposed_;
        private readonly CompositeDisposable cleanup_;

        private int idVm_;

        [GridBinding("Id", nameof(IdVm), true)]
        public int IdVm
        {
            get => idVm_;
            // With a private setter, only UpdateVms changes the Id from inside this class.
            private set => this.RaiseAndSetIfChanged(ref idVm_, value);
        }

        private string nameVm_;

        [GridBinding("Name", nameof(NameVm))]
        public string NameVm
        {
            get => nameVm_;
            set => this.RaiseAndSetIfChanged(ref nameVm_, value);
        }

        private string manufacturerVm_;

        [GridBinding("Manufacturer", nameof(ManufacturerVm))]
        public string ManufacturerVm
        {
            get => manufacturerVm_;
            set => this.RaiseAndSetIfChanged(ref manufacturerVm_, value);
        }

        private string partTypeVm_;

        [GridBinding("PartType", nameof(PartTypeVm))]
        public string PartTypeVm
        {
            get => partTypeVm_;
            set => this.RaiseAndSetIfChanged(ref partTypeVm_, value);
        }

        private string partNumberVm_;

        [GridBinding("PartNumber", nameof(PartNumberVm))]
        public string PartNumberVm
        {
            get => partNumberVm_;
            set => this.RaiseAndSetIfChanged(ref partNumberVm_, value);
        }


        public ConsumableVm(PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            cleanup_ = new CompositeDisposable();

            // Model values are copied in before the watchers are attached.
            UpdateVms(Model);

            this.WatchVmValue(SchedulerProvider, x => x.IdVm, id =>
            {
                // Id needs no null check, since it is an int.
                if (id == Model.Id)
                    return;

                Model = new Consumable(id, Model.Revision, Model.Name, Model.Manufacturer, Model.PartType, Model.PartNumber);
            }, cleanup_, 250d);

            this.WatchVmValue(SchedulerProvider, x => x.NameVm, name =>
            {
                // Null or unchanged names return early, so setting NameVm to null leaves Model
                // untouched.
                if (name == null || name == Model.Name)
                    return;

                Model = new Consumable(Model.Id, Model.Revision, name ?? Model.Name, Model.Manufacturer, Model.PartType, Model.PartNumber);
            }, cleanup_, 250d);

            this.WatchVmValue(SchedulerProvider, x => x.ManufacturerVm, man => {
                // The same null-or-equal guard applies to manufacturer, part type and part number.
                if (man == null || man == Model.Manufacturer)
                    return;

                Model = new Consumable(Model.Id, Model.Revision, Model.Name, man ?? Model.Manufacturer, Model.PartType, Model.PartNumber);
            }, cleanup_, 250d);

            this.WatchVmValue(SchedulerProvider, x => x.PartTypeVm, type => {
                if (type == null || type == Model.PartType)
                    return;

                Model = new Consumable(Model.Id, Model.Revision, Model.Name, Model.Manufacturer, type ?? Model.PartType, Model.PartNumber);
            }, cleanup_, 250d);

            this.WatchVmValue(SchedulerProvider, x => x.PartNumberVm, num => {
                if (num == null || num == Model.PartNumber)
                    return;

                Model = new Consumable(Model.Id, Model.Revision, Model.Name, Model.Manufacturer, Model.PartType, num ?? Model.PartNumber);
            }, cleanup_, 250d);
        }

        public override void AssignModel(Consumable model)
        {
            // A null model is refused here, even though UpdateVms would just skip it.
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            base.AssignModel(model);
            UpdateVms(model);
        }

        /// <summary>
        /// Each property is set through RaiseAndSetIfChanged, so values that are already equal
        /// raise no change notification.
        /// </summary>
        void UpdateVms(Consumable c)
        {
            if (c != null)
            {
                IdVm = c.Id;
                NameVm = c.Name;
                ManufacturerVm = c.Manufacturer;
                PartTypeVm = c.PartType;
                PartNumberVm = c.PartNumber;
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
                    // Disposes the subscriptions collected in cleanup_ by the constructor's
                    // watchers.
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
