/*
 * Presents one MaterialGauge as editable grid fields for id, name and thickness in inches, and
 * keeps the fields and the model in step both ways. The constructor first fills the fields from
 * the current model. It then watches each field, and when a field differs from the model it
 * replaces Model with a new MaterialGauge that copies every other value, Revision included.
 * AssignModel pushes a new model into the fields, and the equality checks in the watchers keep
 * that push from building yet another model.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class MaterialGaugeVm
        : PlasmaTechEditableVmBase<MaterialGauge>, IDisposable
    {
        #region Fields
        private bool disposed_ = false;
        /// <summary>
        /// Every WatchVmValue call in the constructor is given this set, and Dispose(bool) disposes
        /// it, so one Dispose call ends all the watches.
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


        /// <summary>
        /// The grid column binds through to the text box's DisplayValue, while the thickness
        /// watcher below reads its Value.
        /// </summary>
        [GridBinding("Thickness (in)", nameof(ThicknessVm) + "." + nameof(DoubleTextBoxVm.DisplayValue))]
        public DoubleTextBoxVm ThicknessVm { get; }
        #endregion Properties


        #region Constructors
        public MaterialGaugeVm(
            PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            // Thickness is shown with the fine format string and fine precision of the inch unit.
            var inch = UnitDetailProvider.GetUnitByAbbreviation("in");
            var vf = UnitDetailProvider.GetValueFormat(inch);

            ThicknessVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
            {
                MinValue = 0
            };

            ThicknessVm.SetValueFormat(vf.FineFormatString, vf.FinePrecision);
            ThicknessVm.Activator.Activate();

            //Initially display model
            UpdateVms(Model);

            // Propagate local property changes back to model
            //
            this.WatchVmValue(SchedulerProvider, x => x.IdVm, id =>
            {
                // Returning on an equal value means that when UpdateVms writes the model's own id
                // back into this property, no new model is built.
                if (id == Model.Id) { return; }

                Model = new MaterialGauge(
                    id: id,
                    revision: Model.Revision,
                    name: Model.Name,
                    thickness: Model.Thickness);
            },
            cleanup_);

            this.WatchVmValue(SchedulerProvider, x => x.NameVm, name =>
            {
                if (name == Model.Name) { return; }

                // A null name coming from the view keeps the model's current name.
                Model = new MaterialGauge(
                    id: Model.Id,
                    revision: Model.Revision,
                    name: name ?? Model.Name,
                    thickness: Model.Thickness);
            },
            cleanup_);

            this.WatchVmValue(
                SchedulerProvider, x => x.ThicknessVm.Value,
                (thickness) =>
            {
                // The comparison uses the SCALED_VARIANCE tolerance, so a typed value that is
                // within that tolerance of the stored thickness leaves the model unchanged.
                if (thickness.IsEqual(
                    Model.Thickness, MaterialGauge.SCALED_VARIANCE)) { return; }

                // Replace model with new copy
                Model = new MaterialGauge(
                    id: Model.Id,
                    revision: Model.Revision,
                    name: Model.Name,
                    thickness: thickness);
            },
            cleanup_);
        }
        #endregion constructors


        #region Methods
        public override void AssignModel(MaterialGauge model)
        {
            if (model == null) { throw new ArgumentNullException(nameof(model)); }

            base.AssignModel(model);

            // This runs after the base call, so the fields show the model that was just assigned.
            UpdateVms(model);
        }

        private void UpdateVms(MaterialGauge m)
        {
            // A null model leaves the fields as they are.
            if (m == null) { return; }

            IdVm = m.Id;
            NameVm = m.Name;
            ThicknessVm.SetValue(m.Thickness);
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
            // The flag makes any later Dispose call do nothing.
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
