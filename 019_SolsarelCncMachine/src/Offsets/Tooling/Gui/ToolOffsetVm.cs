/*
 * Edits one immutable ToolOffset through separate input view models for pocket, diameter,
 * description and offset position. Each committed input change rebuilds Model as a new ToolOffset
 * with only that field replaced, and skips the rebuild when Model is null or the value already
 * matches. AssignModel goes the other way, pushing a new ToolOffset into the inputs. The
 * constructor activates the input view models by hand; Dispose deactivates them and ends the
 * watcher subscriptions held in cleanup_.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using ReactiveUI;
using UnitDetail = Solsarel.Core.Units.UnitDetail;

namespace Solsarel.Cnc.Machine.Offsets.Tooling.Gui
{
    public class ToolOffsetVm : EditableVmBase<ToolOffset>, IDisposable
    {
        private bool disposed_ = false;
        private readonly CompositeDisposable cleanup_;

        /// <summary>
        /// Reads 0 while no model is assigned; ToolOffsetsVm keys its cache on this value.
        /// </summary>
        public int IndexVm => Model?.Index ?? 0;
        public string IndexTitle => Translator.Translate("Index");

        public IntInputTextBoxVm PocketVm { get; }
        public DoubleTextBoxVm DiameterVm { get; }

        private string descriptionVm_;

        public string DescriptionVm
        {
            get => descriptionVm_;
            set => this.RaiseAndSetIfChanged(ref descriptionVm_, value);
        }

        public UnitizedPositionVm OffsetVm { get; set; }

        public ToolOffsetVm(EditingVmCommonServices services)
            : base(services)
        {
            cleanup_ = new CompositeDisposable();
            var defaultDistanceUnit = Services.UnitDetailProvider.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Distance);
            var valueFormat = Services.UnitDetailProvider.GetValueFormat(defaultDistanceUnit);

            // The diameter cannot go negative, and its display format follows the user's distance
            // unit.
            DiameterVm = new DoubleTextBoxVm(SchedulerProvider, services.Translator) { MinValue = 0.0 };
            DiameterVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);
            DiameterVm.Activator.Activate();

            this.WatchCommittedVmValue(x => x.DiameterVm.Value, 
                diameter =>
                {
                    // Compares within DiameterVm.ScaledVariance rather than exactly, so a
                    // difference inside that tolerance does not create a new model.
                    if ((Model == null) || (diameter.IsEqual(Model.Diameter.Value, DiameterVm.ScaledVariance))) return;
                    // The new diameter is tagged with the user's current distance unit, the same
                    // unit the input was formatted in.
                    Model = new ToolOffset(
                        Model.Index,
                        Model.Offset,
                        Model.Pocket,
                        new UnitizedValue<double>(
                            Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Distance), diameter),
                        Model.Description);
                }, cleanup_);

            PocketVm = new IntInputTextBoxVm(SchedulerProvider, services.Translator);
            PocketVm.MinValue = 0;
            PocketVm.Activator.Activate();

            this.WatchCommittedVmValue(x => x.PocketVm.Value, 
                pocket =>
                {
                    if ((Model == null) || (pocket == Model.Pocket)) return;

                    Model = new ToolOffset(
                        Model.Index,
                        Model.Offset,
                        pocket,
                        Model.Diameter,
                        Model.Description);
                }, cleanup_);

            this.WatchCommittedVmValue(x => x.DescriptionVm,
                description =>
                {
                    if ((Model == null) || (description == Model.Description)) return;
                    Model = new ToolOffset(
                        Model.Index,
                        Model.Offset,
                        Model.Pocket,
                        Model.Diameter,
                        description);
                }, cleanup_);
            
            OffsetVm = new UnitizedPositionVm(services);
            OffsetVm.NonFrameworkActivate();

            this.WatchCommittedVmValue(x => x.OffsetVm.Model,
                offset =>
                {
                    // A null position from OffsetVm is ignored, and ValueEquals decides whether
                    // the position really differs before Model is replaced.
                    if ((Model == null) || (offset == null) || (offset.ValueEquals(Model.Offset, true))) return;

                    Model = new ToolOffset(
                        Model.Index,
                        offset,
                        Model.Pocket,
                        Model.Diameter,
                        Model.Description);
                }, cleanup_);

            // UpdateVms does nothing while Model is null.
            UpdateVms(Model);
        }

        /// <summary>
        /// Throws on null. The inputs are refreshed only after base.AssignModel, so any watcher
        /// callback their new values trigger compares against the new Model and returns early.
        /// </summary>
        public override void AssignModel(ToolOffset model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            OffsetVm.AssignModel(model.Offset);
            base.AssignModel(model);
            UpdateVms(model);
        }

        /// <summary>
        /// Pushes the model's values into the inputs and raises IndexVm, which is computed and has
        /// no setter that could raise it.
        /// </summary>
        private void UpdateVms(ToolOffset model)
        {
            if (model != null)
            {
                this.RaisePropertyChanged(nameof(IndexVm));
                PocketVm.SetValue(model.Pocket);
                DiameterVm.SetValue(model.Diameter.Units.GetConversionTo(model.Diameter.Units) * model.Diameter.Value);
                DescriptionVm = model.Description;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the first call does any work; the disposing branch undoes the constructor's manual
        /// activations before ending the watcher subscriptions.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    OffsetVm.NonFrameworkDeactivate();
                    PocketVm.Activator.Deactivate(false);
                    DiameterVm.Activator.Deactivate(false);
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
