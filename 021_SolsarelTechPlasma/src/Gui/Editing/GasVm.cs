/*
 * Makes a gas editable as a grid row through id, name and abbreviation properties that mirror the
 * model. The constructor copies the current model into those properties, then watches each one. A
 * value that differs from Model replaces it with a new Gas that has the same revision and only
 * that field changed. AssignModel pushes a new model's values into the properties, and the watches
 * return early when a value already matches Model, so the two directions do not feed each other.
 * The watches are given _cleanup, which Dispose releases.
 */
#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

using Solsarel.Core.Gui;
using ReactiveUI;
using static Solsarel.Core.Gui.EditableExtensions;

#endregion //Using Directives

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    //====================================================================================================
    public class GasVm : PlasmaTechEditableVmBase<Gas>, IDisposable
    {
        #region Fields

        private bool                _disposed;
        private readonly CompositeDisposable _cleanup;

        /// <summary>
        /// Backing fields for the three bound properties, written through RaiseAndSetIfChanged.
        /// </summary>
        private int                 idVm_;
        private string              nameVm_;
        private string              abbreviationVm_;

        #endregion //Fields

        #region Constructors

        public GasVm(PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            _cleanup = new CompositeDisposable();

            // Copies the model the base holds into the properties before the watches are set up;
            // UpdateVms skips a null model.
            UpdateVms(Model);

            this.WatchVmValue(SchedulerProvider, vm => vm.IdVm, id =>
                {
                    if (id == Model.Id)
                    {
                        return;
                    }

                    // The Gas is rebuilt in full with the new id, and Revision is carried over
                    // unchanged.
                    Model = new Gas(id, Model.Revision, Model.Name, Model.Abbreviation);
                }, _cleanup);

            this.WatchVmValue(SchedulerProvider, vm => vm.NameVm, name =>
                {
                    // String == compares ordinally, so a change in case alone counts as an edit.
                    if (name == Model.Name)
                    {
                        return;
                    }

                    // A null name falls back to the current one through ??, so clearing the field
                    // does not overwrite the model's name.
                    Model = new Gas(Model.Id, Model.Revision, name ?? Model.Name, Model.Abbreviation);
                }, _cleanup);

            this.WatchVmValue(SchedulerProvider, vm => vm.AbbreviationVm, abbr =>
                {
                    if (abbr == Model.Abbreviation)
                    {
                        return;
                    }

                    // Same fallback for the abbreviation: a null entry keeps Model.Abbreviation.
                    Model = new Gas(Model.Id, Model.Revision, Model.Name, abbr ?? Model.Abbreviation);
                }, _cleanup);
        }

        #endregion //Constructors

        #region Properties

        [GridBinding("Id", nameof(IdVm), true)]
        public int IdVm
        {
            get
            {
                return idVm_;
            }
            // This setter is public, so an edited id reaches the model through the id watch.
            set
            {
                this.RaiseAndSetIfChanged(ref idVm_, value);
            }
        }

        [GridBinding("Name", nameof(NameVm), false)]
        public string NameVm
        {
            get
            {
                return nameVm_;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref nameVm_, value);
            }
        }

        [GridBinding("Abbreviation", nameof(AbbreviationVm), false)]
        public string AbbreviationVm
        {
            get
            {
                return abbreviationVm_;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref abbreviationVm_, value);
            }
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// A null model is rejected. After the base stores the model, UpdateVms copies its fields
        /// into the properties, and each watch returns when a field matches Model.
        /// </summary>
        public override void AssignModel(Gas model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            base.AssignModel(model);

            UpdateVms(model);
        }

        /// <summary>
        /// A null gas leaves the properties as they are. Otherwise all three are overwritten, and
        /// each one that changes raises its own notification.
        /// </summary>
        private void UpdateVms(Gas g)
        {
            if (g != null)
            {
                IdVm        = g.Id;
                NameVm      = g.Name;
                AbbreviationVm
                            = g.Abbreviation;
            }
        }

        public void Dispose()
        {
            // Dispose(true) releases _cleanup and ends the three watches, and the finalizer is
            // then suppressed.
            Dispose(true);

            // Take yourself off the Finalization queue to prevent finalization code for this object from executing.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // When disposing is false, _cleanup is left alone and only the flag is set.
                if (disposing)
                {
                    _cleanup.Dispose();
                }

                _disposed = true;
            }
        }

        #endregion //Methods
    }
    //====================================================================================================
}
