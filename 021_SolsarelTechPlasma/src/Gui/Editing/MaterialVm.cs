/*
 * Presents one Material as editable grid fields for id, name and abbreviation, and keeps the
 * fields and the model in step both ways. The constructor first fills the fields from the current
 * model. It then watches each field, and when a field differs from the model it replaces Model
 * with a new Material that copies the other values, including Revision and GaugeTable, which has
 * no field here. AssignModel pushes a model into the fields, and the equality checks in the
 * watchers stop that push from creating another model.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class MaterialVm
        : PlasmaTechEditableVmBase<Material>, IDisposable
    {
        #region Fields
        private bool disposed_ = false;
        /// <summary>
        /// Every WatchVmValue call in the constructor is given this set, and Dispose(bool) disposes
        /// it.
        /// </summary>
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        #endregion fields


        #region Properties
        [GridBinding("Id", nameof(IdVm), true)]
        public int IdVm
        {
            get => idVm_;
            set => this.RaiseAndSetIfChanged(ref idVm_, value);
        }
        private int idVm_;


        [GridBinding("Name", nameof(NameVm))]
        public string NameVm
        {
            get => nameVm_;
            set => this.RaiseAndSetIfChanged(ref nameVm_, value);
        }
        private string nameVm_;


        [GridBinding("Abbreviation", nameof(AbbreviationVm))]
        public string AbbreviationVm
        {
            get => abbreviationVm_;
            set => this.RaiseAndSetIfChanged(ref abbreviationVm_, value);
        }
        private string abbreviationVm_;
        #endregion Properties


        #region Constructors
        public MaterialVm(
            PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            //Initially display model
            UpdateVms(Model);

            // Propagate local property changes back to model
            //
            this.WatchVmValue(SchedulerProvider, x => x.IdVm, id =>
            {
                // An equal id returns early, so when UpdateVms writes the model's own id back into
                // this property, no new model is built.
                if (id == Model.Id) { return; }

                // The gauge table is carried over from the current model, because this view model
                // does not edit it.
                Model = new Material(
                    id: id, 
                    revision: Model.Revision, 
                    name: Model.Name, 
                    abbreviation: Model.Abbreviation, 
                    gaugeTable: Model.GaugeTable);
            },
            cleanup_);

            this.WatchVmValue(SchedulerProvider, x => x.NameVm, name =>
            {
                if (name == Model.Name) { return; }

                // A null name coming from the view keeps the model's current name.
                Model = new Material(
                    id: Model.Id, 
                    revision: Model.Revision, 
                    name: name ?? Model.Name, 
                    abbreviation: Model.Abbreviation, 
                    gaugeTable: Model.GaugeTable);
            },
            cleanup_);

            this.WatchVmValue(SchedulerProvider, x => x.AbbreviationVm, abbr =>
            {
                if (abbr == Model.Abbreviation) { return; }

                // In the same way, a null abbreviation keeps the model's current abbreviation.
                Model = new Material(
                    id: Model.Id, 
                    revision: Model.Revision, 
                    name: Model.Name, 
                    abbreviation: abbr ?? Model.Abbreviation, 
                    gaugeTable: Model.GaugeTable);
            },
            cleanup_);
        }
        #endregion Constructors


        #region Methods
        public override void AssignModel(Material model)
        {
            // A null model is rejected here, while UpdateVms on its own would just ignore it.
            if (model == null) { throw new ArgumentNullException(nameof(model)); }

            base.AssignModel(model);

            // This runs after the base call, so the fields show the model that was just assigned.
            UpdateVms(model);
        }

        private void UpdateVms(Material m)
        {
            if (m == null) { return; }

            IdVm = m.Id;
            NameVm = m.Name;
            AbbreviationVm = m.Abbreviation;
        }
        #endregion methods

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
        #endregion
    }
}
