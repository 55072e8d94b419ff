namespace Solsarel.Tech.Plasma.Gui.Editing
{
    using System;
    using System.Reactive.Disposables;
    using Solsarel.Core.Gui;
    using ReactiveUI;

    /// <summary>
    /// Process editing view model.
    /// </summary>
    public class PlasmaProcessVm
        : PlasmaTechEditableVmBase<PlasmaProcess>,
            IDisposable
    {
        #region Private fields

        /// <summary>
        /// Whether already called Dispose.
        /// </summary>
        private bool disposed_;

        /// <summary>
        /// Clean up when disposing.
        /// </summary>
        private readonly CompositeDisposable cleanup_;

        /// <summary>
        /// The Process Id.
        /// </summary>
        private int idVm_;

        /// <summary>
        /// The Process Name.
        /// </summary>
        private string nameVm_;

        #endregion

        #region Public constructors

        /// <summary>
        /// Create the PlasmaProcessVm.
        /// </summary>
        /// <param name="vmScope">Common services for the main view model.</param>
        public PlasmaProcessVm(PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            // This is created first because every watch below adds its subscription to it.
            this.cleanup_ = new CompositeDisposable();

            // process index vm
            this.ProcessIndexVm = new IntInputTextBoxVm(this.SchedulerProvider, this.Translator);
            // Indices below zero are rejected by the input.
            this.ProcessIndexVm.MinValue = 0;
            this.ProcessIndexVm.Activator.Activate();

            // set initial values
            this.UpdateVms(this.Model);

            // setup data binding for consistent update
            this.WatchVmValue<PlasmaProcessVm, int>(
                this.SchedulerProvider,
                v => v.IdVm,
                id =>
                {
                    // Only a real difference rebuilds the record. Values pushed back into the
                    // fields from the record by UpdateVms match it already and leave it as it is.
                    if (id != this.Model.Id)
                    {
                        // The record is rebuilt instead of changed in place. The revision is
                        // carried over unchanged, and only the edited value differs.
                        this.Model = new PlasmaProcess(
                            id,
                            this.Model.Revision,
                            this.Model.Name,
                            this.Model.ProcessIndex);
                    }
                },
                this.cleanup_);

            this.WatchVmValue<PlasmaProcessVm, string>(
                this.SchedulerProvider,
                v => v.NameVm,
                name =>
                {
                    if (name != this.Model.Name)
                    {
                        // A null name keeps the current name rather than clearing it, though a new
                        // record is still built.
                        this.Model = new PlasmaProcess(
                            this.Model.Id,
                            this.Model.Revision,
                            name ?? this.Model.Name,
                            this.Model.ProcessIndex);
                    }
                },
                this.cleanup_);

            // This watches the nested input's Value, so a typed index reaches the record through
            // the same rebuild path as the other fields.
            this.WatchVmValue<PlasmaProcessVm, int>(
                this.SchedulerProvider,
                v => v.ProcessIndexVm.Value,
                index =>
                {
                    if (index != this.Model.ProcessIndex)
                    {
                        this.Model = new PlasmaProcess(
                            this.Model.Id,
                            this.Model.Revision,
                            this.Model.Name,
                            index);
                    }
                },
                this.cleanup_);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the Process Id.
        /// </summary>
        [GridBinding("Id", "IdVm", true)]
        public int IdVm
        {
            get
            {
                return this.idVm_;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref this.idVm_, value);
            }
        }

        /// <summary>
        /// Gets or sets the Process Name.
        /// </summary>
        [GridBinding("Name", "NameVm", false)]
        public string NameVm
        {
            get
            {
                return this.nameVm_;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref this.nameVm_, value);
            }
        }

        /// <summary>
        /// Gets the Process process index.
        /// </summary>
        [GridBinding("Process Index", "ProcessIndexVm.DisplayValue", false)]
        public IntInputTextBoxVm ProcessIndexVm { get; }

        #endregion Public properties

        #region Public methods

        /// <inheritdoc />
        public override void AssignModel(PlasmaProcess model)
        {
            // A null record is refused here. UpdateVms itself skips null, so it can still run from
            // the constructor.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The base model is assigned before the fields are refreshed. When the watches fire
            // for those fields they compare against the new record, find no difference and rebuild
            // nothing.
            base.AssignModel(model);
            this.UpdateVms(model);
        }

        /// <summary>
        /// Cleanup when disposing.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup when disposing.
        /// </summary>
        /// <param name="disposing">Whether to cleanup managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Later calls do nothing, so the subscriptions are disposed at most once.
            if (!this.disposed_)
            {
                if (disposing)
                {
                    // dispose-out managed resources
                    this.cleanup_.Dispose();
                }

                this.disposed_ = true;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Updates the VMs from the specified model.
        /// </summary>
        /// <param name="model">The model to update from.</param>
        private void UpdateVms(PlasmaProcess model)
        {
            if (model != null)
            {
                this.IdVm = model.Id;
                this.NameVm = model.Name;
                this.ProcessIndexVm.SetValue(model.ProcessIndex);
            }
        }
        #endregion
    }
}
