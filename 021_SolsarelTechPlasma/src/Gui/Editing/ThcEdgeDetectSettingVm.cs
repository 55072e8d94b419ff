/*
 * Edits one THC edge detect setting as a grid row made of an integer Id and five double text
 * boxes, which the grid reaches through GridBinding attributes. Each text box's Value is watched
 * on the scheduler provider. When a value differs from the current model by more than
 * EDGE_EQUALITY_SCALED_VARIANCE, Model is replaced with a new ThcEdgeDetectSetting that copies
 * every other field and keeps the Revision. In the other direction, AssignModel pushes a model's
 * fields into the text boxes through UpdateVms. All watch subscriptions go into one
 * CompositeDisposable that Dispose releases.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using ReactiveUI;
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class ThcEdgeDetectSettingVm : PlasmaTechEditableVmBase<ThcEdgeDetectSetting>, IDisposable
    {
        private bool disposed_ = false;
        /// <summary>
        /// Collects the subscription passed to each WatchVmValue call, so Dispose can end them all
        /// together.
        /// </summary>
        private readonly CompositeDisposable cleanup_;

        #region Public Properties - View Bindings

        private int idVm_;
        [GridBinding("Id", nameof(IdVm), true)]
        public int IdVm { get => this.idVm_; set => this.RaiseAndSetIfChanged(ref idVm_, value); }

        /// <summary>
        /// The binding path is built with nameof, giving for example
        /// "MaterialThicknessMinVm.DisplayValue", so the column binds through the text box to its
        /// DisplayValue rather than to the property itself.
        /// </summary>
        [GridBinding("Minimum Material Thickness", nameof(MaterialThicknessMinVm) + "." + nameof(MaterialThicknessMinVm.DisplayValue))]
        public DoubleTextBoxVm MaterialThicknessMinVm { get; }

        [GridBinding("Maximum Material Thickness", nameof(MaterialThicknessMaxVm) + "." + nameof(MaterialThicknessMaxVm.DisplayValue))]
        public DoubleTextBoxVm MaterialThicknessMaxVm { get; }

        [GridBinding("Positive Slope", nameof(PositiveSlopeVm) + "." + nameof(PositiveSlopeVm.DisplayValue))]
        public DoubleTextBoxVm PositiveSlopeVm { get; }

        [GridBinding("Edge Bound", nameof(EdgeBoundVm) + "." + nameof(EdgeBoundVm.DisplayValue))]
        public DoubleTextBoxVm EdgeBoundVm { get; }

        [GridBinding("Sample Slope", nameof(SampleSlopeVm) + "." + nameof(SampleSlopeVm.DisplayValue))]
        public DoubleTextBoxVm SampleSlopeVm { get; }
        #endregion


        public ThcEdgeDetectSettingVm(
            PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            cleanup_ = new CompositeDisposable();
            UpdateVms(Model);

            // Only the inch format is used below: every text box, the slopes and edge bound
            // included, gets its fine format string and fine precision.
            var inUnits = UnitDetailProvider.GetUnitByAbbreviation("in");
            var inFormat = UnitDetailProvider.GetValueFormat(inUnits);
            var vUnits = UnitDetailProvider.GetUnitByAbbreviation("v");
            var vFormat = UnitDetailProvider.GetValueFormat(vUnits);
            var aUnits = UnitDetailProvider.GetUnitByAbbreviation("a");
            var aFormat = UnitDetailProvider.GetValueFormat(aUnits);
            // Runs when IdVm changes. If the new value already matches Model.Id, as it does after
            // UpdateVms copies the model's Id in, it returns without building a new model.
            this.WatchVmValue(this.SchedulerProvider, x => x.IdVm, (int id) =>
            {
                if (id == Model.Id) { return; }
                // The setting is rebuilt rather than changed in place: the handler passes the new
                // Id plus every other constructor argument taken from the current Model.
                Model = new ThcEdgeDetectSetting(
                    id, Model.Revision, 
                    Model.MaterialThicknessMin, Model.MaterialThicknessMax, 
                    Model.PositiveSlope, Model.EdgeBound, 
                    Model.SampleSlope);
            }, cleanup_);

            this.MaterialThicknessMinVm = new DoubleTextBoxVm(this.SchedulerProvider, this.Translator)
            { MinValue = 0 };
            MaterialThicknessMinVm.SetValueFormat(inFormat.FineFormatString, inFormat.FinePrecision);
            MaterialThicknessMinVm.Activator.Activate();
            this.WatchVmValue(this.SchedulerProvider, x => x.MaterialThicknessMinVm.Value, (double thick) =>
            {
                // Doubles are compared within the EDGE_EQUALITY_SCALED_VARIANCE tolerance, so a
                // change inside that tolerance leaves Model as it is, and values pushed in by
                // UpdateVms do not trigger a rebuild.
                if (thick.IsEqual(Model.MaterialThicknessMin, ThcEdgeDetectSetting.EDGE_EQUALITY_SCALED_VARIANCE)) { return; }
                Model = new ThcEdgeDetectSetting(
                    Model.Id, Model.Revision, thick, Model.MaterialThicknessMax,
                    Model.PositiveSlope, Model.EdgeBound, 
                    Model.SampleSlope);
            }, cleanup_);

            this.MaterialThicknessMaxVm = new DoubleTextBoxVm(this.SchedulerProvider, this.Translator)
            { MinValue = 0 };
            MaterialThicknessMaxVm.SetValueFormat(inFormat.FineFormatString, inFormat.FinePrecision);
            MaterialThicknessMaxVm.Activator.Activate();            
            this.WatchVmValue(this.SchedulerProvider, x => x.MaterialThicknessMaxVm.Value, (double thick) =>
            {
                if (thick.IsEqual(Model.MaterialThicknessMax, ThcEdgeDetectSetting.EDGE_EQUALITY_SCALED_VARIANCE)) { return; }
                // Minimum and maximum thickness are each replaced on their own. Nothing here
                // compares the new maximum with the current minimum.
                Model = new ThcEdgeDetectSetting(
                    Model.Id, Model.Revision, Model.MaterialThicknessMin, thick,
                    Model.PositiveSlope, Model.EdgeBound, 
                    Model.SampleSlope);
            }, cleanup_);

            this.PositiveSlopeVm = new DoubleTextBoxVm(this.SchedulerProvider, this.Translator)
            { MinValue = 0 };
            PositiveSlopeVm.SetValueFormat(inFormat.FineFormatString, inFormat.FinePrecision);
            PositiveSlopeVm.Activator.Activate();            
            this.WatchVmValue(this.SchedulerProvider, x => x.PositiveSlopeVm.Value, (double slope) =>
            {
                if (slope.IsEqual(Model.PositiveSlope, ThcEdgeDetectSetting.EDGE_EQUALITY_SCALED_VARIANCE)) { return; }
                // Only the positive slope argument changes. The Id and Revision are carried over
                // from the current Model.
                Model = new ThcEdgeDetectSetting(
                    Model.Id, Model.Revision, 
                    Model.MaterialThicknessMin, Model.MaterialThicknessMax,
                    slope, Model.EdgeBound, 
                    Model.SampleSlope);
            }, cleanup_);

            // Unlike the other four text boxes, this one gets no MinValue.
            this.EdgeBoundVm = new DoubleTextBoxVm(this.SchedulerProvider, this.Translator);
            EdgeBoundVm.SetValueFormat(inFormat.FineFormatString, inFormat.FinePrecision);
            EdgeBoundVm.Activator.Activate();            
            this.WatchVmValue(this.SchedulerProvider, x => x.EdgeBoundVm.Value, (double bound) =>
            {
                if (bound.IsEqual(Model.EdgeBound, ThcEdgeDetectSetting.EDGE_EQUALITY_SCALED_VARIANCE)) { return; }
                Model = new ThcEdgeDetectSetting(
                    Model.Id, Model.Revision,
                    Model.MaterialThicknessMin, Model.MaterialThicknessMax,
                    Model.PositiveSlope, bound,
                    Model.SampleSlope);
            }, cleanup_);

            this.SampleSlopeVm = new DoubleTextBoxVm(this.SchedulerProvider, this.Translator)
            { MinValue = 0 };
            SampleSlopeVm.SetValueFormat(inFormat.FineFormatString, inFormat.FinePrecision);
            SampleSlopeVm.Activator.Activate();
            this.WatchVmValue(this.SchedulerProvider, x => x.SampleSlopeVm.Value, (double slope) =>
            {
                if (slope.IsEqual(Model.SampleSlope, ThcEdgeDetectSetting.EDGE_EQUALITY_SCALED_VARIANCE)) { return; }
                // Replaces only the sample slope, the last constructor argument, and keeps the
                // five values before it from the current Model.
                Model = new ThcEdgeDetectSetting(
                    Model.Id, Model.Revision,
                    Model.MaterialThicknessMin, Model.MaterialThicknessMax,
                    Model.PositiveSlope, Model.EdgeBound,
                    slope);
            }, cleanup_);
        }

        /// <summary>
        /// Throws on null, then hands the model to the base class before UpdateVms copies its
        /// fields into the view models. The field watchers then see values equal to the model and
        /// do not rebuild it.
        /// </summary>
        public override void AssignModel(ThcEdgeDetectSetting model)
        {
            if (model == null) { throw new ArgumentNullException(nameof(model)); }

            base.AssignModel(model);

            UpdateVms(model);
        }

        private void UpdateVms(ThcEdgeDetectSetting model)
        {
            // Null is skipped silently. Otherwise IdVm is set directly and each text box is set
            // through SetValue.
            if (model != null)
            {
                this.IdVm = model.Id;

                this.MaterialThicknessMinVm.SetValue(model.MaterialThicknessMin);
                this.MaterialThicknessMaxVm.SetValue(model.MaterialThicknessMax);
                this.PositiveSlopeVm.SetValue(model.PositiveSlope);
                this.EdgeBoundVm.SetValue(model.EdgeBound);
                this.SampleSlopeVm.SetValue(model.SampleSlope);
            }
        }

        public void Dispose()
        {
            // Runs the managed cleanup path and then suppresses finalization for this instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guarded by disposed_, so repeated calls dispose cleanup_ at most once. With
            // disposing false, only the flag is set.
            if (!this.disposed_)
            {
                if (disposing)
                {
                    // Ends every watch subscription, so later text-box changes no longer replace
                    // Model.
                    this.cleanup_.Dispose();
                }

                this.disposed_ = true;
            }
        }
    }
}
