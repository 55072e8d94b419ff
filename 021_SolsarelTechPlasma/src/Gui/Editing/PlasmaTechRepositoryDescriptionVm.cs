/*
 * Mirrors a repository description into three field editors and writes each user change straight
 * into the model. AssignModel copies the model's values into the editors; the watchers then see
 * those same values and write nothing, as each writes only a value that differs from the model.
 * Changes made while no model is assigned are dropped.
 */
using System.Reactive.Disposables;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Edits the name, manufacturer and Id of a repository. The description is a mutable object, so
    /// each edit is written into it and marks the repository as changed.
    /// </summary>
    public class PlasmaTechRepositoryDescriptionVm : PlasmaTechEditableVmBase<PlasmaTechRepositoryDescription>
    {
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

        public TitledValueVm<string> NameVm { get; }
        public TitledValueVm<string> ManufacturerVm { get; }
        public TitledIntTextBoxVm IdVm { get; }

        public PlasmaTechRepositoryDescriptionVm(PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            Title = Translator.Translate("Summary");
            NameVm = new TitledValueVm<string>() { Title = Translator.Translate("Name") };
            ManufacturerVm = new TitledValueVm<string>() { Title = Translator.Translate("Manufacturer") };
            // The Id editor accepts values from 0 to int.MaxValue.
            IdVm = new TitledIntTextBoxVm(Translator.Translate("Id"), SchedulerProvider, Translator, 0, int.MaxValue);

            this.WatchVmValue(SchedulerProvider, x => x.NameVm.Value, name =>
            {
                // A null name is never written back; the same holds for the manufacturer.
                if (Model != null && name != null && name != Model.Name) Model.Name = name;
            }, cleanup_);
            this.WatchVmValue(SchedulerProvider, x => x.ManufacturerVm.Value, manufacturer =>
            {
                if (Model != null && manufacturer != null && manufacturer != Model.Manufacturer) Model.Manufacturer = manufacturer;
            }, cleanup_);
            this.WatchVmValue(SchedulerProvider, x => x.IdVm.UserInput.Value, id =>
            {
                if (Model != null && id != Model.Id) Model.Id = id;
            }, cleanup_);
        }

        public override void AssignModel(PlasmaTechRepositoryDescription model)
        {
            base.AssignModel(model);
            // With a null model the editors keep the values they already show.
            if (model != null)
            {
                NameVm.Value = model.Name;
                ManufacturerVm.Value = model.Manufacturer;
                IdVm.UserInput.SetValue(model.Id);
            }
        }
    }
}
