/*
 * Wraps a THC edge-detect setting table model as a grid row view model, exposing getter-only
 * projections of its id, name, material, consumable group and length-unit abbreviation, each
 * tagged with a GridBinding title constant. Assigning a model raises change notifications for the
 * text projections, and disposal releases a composite of disposables once.
 */
using System;
using System.Reactive.Disposables;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class ThcEdgeDetectSettingTableVm : PlasmaTechEditableVmBase<ThcEdgeDetectSettingTable>, IDisposable
    {
        private bool disposed_;

        private readonly CompositeDisposable cleanup_;

        public const string IdTitle = "Id";
        public const string NameTitle = "Table Name";
        public const string MaterialTitle = "Material";
        public const string ConsumableGroupTitle = "Consumable Group";
        public const string UnitsTitle = "Units";

        /// <summary>
        /// IdVm falls back to 0 when no model is assigned, while the text projections yield null if
        /// the model or any nested object is missing.
        /// </summary>
        [GridBinding(IdTitle, nameof(IdVm))]
        public int IdVm => Model?.Id ?? 0;

        [GridBinding(NameTitle, nameof(NameVm))]
        public string NameVm => Model?.Name;

        [GridBinding(MaterialTitle, nameof(MaterialVm))]
        public string MaterialVm => Model?.Material?.Name;

        [GridBinding(ConsumableGroupTitle, nameof(ConsumableGroupVm))]
        public string ConsumableGroupVm => Model?.ConsumableGroup?.Name;

        [GridBinding(UnitsTitle, nameof(LengthUnitsVm))]
        public string LengthUnitsVm => Model?.LengthUnit?.Abbreviation;

        public ThcEdgeDetectSettingTableVm(PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            cleanup_ = new CompositeDisposable();
        }

        public override void AssignModel(ThcEdgeDetectSettingTable model)
        {
            // A null model is rejected before the base assignment runs.
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            base.AssignModel(model);
            // Only the four text projections are announced here; IdVm is not.
            this.RaisePropertyChanged(nameof(NameVm));
            this.RaisePropertyChanged(nameof(MaterialVm));
            this.RaisePropertyChanged(nameof(ConsumableGroupVm));
            this.RaisePropertyChanged(nameof(LengthUnitsVm));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops, and cleanup_ is released only
            // when disposing is true.
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
