using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using ReactiveUI;
using Serilog;

namespace Solsarel.Cnc.Machine.Offsets.Work.Gui
{
    /// <summary>
    /// A WorkOffsetVm
    /// </summary>
    public class WorkOffsetVm : EditableVmBase<WorkOffset>, IDisposable
    {
        /// <summary>
        /// Holds the subscription that writes OffsetVm edits back into Model; disposed with this
        /// view-model.
        /// </summary>
        private readonly CompositeDisposable cleanup_;

        private bool disposed_ = false;

        /// <summary>
        /// Construct a new instance
        /// </summary>
        /// <param name="services">The editing services used</param>
        public WorkOffsetVm(EditingVmCommonServices services)
            : base(services)
        {
            this.cleanup_ = new CompositeDisposable();
            // Model may still be null at this point; UpdateVms does nothing for a null model.
            UpdateVms(Model);

            UnitDetail unitDetail = this.Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear);

            this.Services.UnitDetailProvider.GetValueFormat(unitDetail);

            this.OffsetVm = new UnitizedPositionVm(services);
            this.OffsetVm.NonFrameworkActivate();

            // Replaces Model with a new WorkOffset that keeps the index and takes the edited
            // offset. Value-equal offsets are ignored, so a model assigned from outside that flows
            // back through OffsetVm does not trigger a second replacement.
            this.WatchCommittedVmValue(x => x.OffsetVm.Model, offset =>
            {
                if ((this.Model == null) || (offset == null) || offset.ValueEquals(this.Model.Offset, true))
                {
                    return;
                }

                this.Model = new WorkOffset(this.Model.Index, offset);
            }, this.cleanup_);
        }

        /// <inheritdoc/>
        public override void AssignModel(WorkOffset model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Do this to transfer the new model data over to the vms
            this.OffsetVm.AssignModel(model.Offset);

            base.AssignModel(model);
            UpdateVms(model);
        }

        /// <summary>
        /// I know the common pattern is to use ReactiveObject.ChangeTrackingEnabled,
        /// but this seems an easier way to handle the stuff where I want to override
        /// the whole model, and not reflect it down.
        /// </summary>
        /// <param name="model">The model to take control data from</param>
        private void UpdateVms(WorkOffset model)
        {
            if (model != null)
            {
                // Only IndexVm is raised here. WorkCoordinateVm reads the same model but gets no
                // change notification from this method.
                this.RaisePropertyChanged(nameof(this.IndexVm));
            }
        }

        /// <summary>
        /// Gets the index of the offset being modified.
        /// </summary>
        public int IndexVm => this.Model?.Index ?? 0;

        /// <summary>
        /// Gets the name of the work coordinate being modified.
        /// </summary>
        public string WorkCoordinateVm => this.Model?.Name ?? string.Empty;

        /// <summary>
        /// The control for editing the absolute offset of a work coordinate.
        /// </summary>
        public UnitizedPositionVm OffsetVm { get; set; }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed_ == false)
            {
                if (disposing == true)
                {
                    // OffsetVm was activated by hand in the constructor, so it is deactivated by
                    // hand before the watcher subscription is released.
                    this.OffsetVm.NonFrameworkDeactivate();
                    this.cleanup_.Dispose();
                }

                this.disposed_ = true;
            }
        }
    }
}
