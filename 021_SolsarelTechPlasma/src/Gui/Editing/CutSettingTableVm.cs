/*
 * Presents a cut setting table as one grid row whose columns are all computed on demand from the
 * assigned model through null-conditional access. A missing model, or a missing material, gas,
 * process or length unit, shows as null, or as 0 for the id. Nothing backs these properties, so
 * AssignModel raises change notifications after the base stores the model, which makes bound views
 * read the new values.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using ReactiveUI;
using static Solsarel.Core.Gui.EditableExtensions;

#endregion //Using Directives

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    //====================================================================================================
    public class CutSettingTableVm : PlasmaTechEditableVmBase<CutSettingTable>, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set by the first Dispose(bool) call, so any later call does nothing.
        /// </summary>
        private bool                _disposed;
        /// <summary>
        /// Created in the constructor, so Dispose(bool) can release it without a null check.
        /// </summary>
        private readonly CompositeDisposable _cleanup;

        #endregion //Fields

        #region Constructors

        public CutSettingTableVm(PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            _cleanup = new CompositeDisposable();
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// These titles are const because attribute arguments must be compile-time constants; each
        /// one names one grid column below.
        /// </summary>
        public const string IdTitle             = "Id";
        public const string NameTitle           = "Table Name";
        public const string MaterialTitle       = "Material";
        public const string PlasmaGasTitle      = "Plasma Gas";
        public const string ShieldGasTitle      = "Shield Gas";
        public const string PlasmaProcessTitle  = "Plasma Process";
        public const string UnitsTitle          = "Units";

        /// <summary>
        /// The property path is given with nameof, so renaming the property keeps the binding in
        /// step.
        /// </summary>
        [GridBinding(IdTitle, nameof(IdVm), true)]
        public int IdVm => Model?.Id ?? 0;

        [GridBinding(NameTitle, nameof(NameVm), true)]
        public string NameVm => Model?.Name;

        /// <summary>
        /// Two-level null-conditional: null when either Model or its Material is null, so a partly
        /// filled table still renders.
        /// </summary>
        [GridBinding(MaterialTitle, nameof(MaterialVm), true)]
        public string MaterialVm => Model?.Material?.Name;

        [GridBinding(PlasmaGasTitle, nameof(PlasmaGasVm), true)]
        public string PlasmaGasVm => Model?.PlasmaGas?.Name;

        [GridBinding(ShieldGasTitle, nameof(ShieldGasVm), true)]
        public string ShieldGasVm => Model?.ShieldGas?.Name;

        [GridBinding(PlasmaProcessTitle, nameof(PlasmaProcessVm), true)]
        public string PlasmaProcessVm => Model?.PlasmaProcess?.Name;

        [GridBinding(UnitsTitle, nameof(LengthUnitsVm), true)]
        public string LengthUnitsVm => Model?.LengthUnit?.Abbreviation;

        #endregion //Properties

        #region Methods

        public override void AssignModel(CutSettingTable model)
        {
            // A null model is rejected before the base sees it.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            base.AssignModel(model);

            // These properties have no backing fields and no setters, so raising PropertyChanged
            // by hand is the only way a bound view learns they changed.
            this.RaisePropertyChanged(nameof(NameVm));
            this.RaisePropertyChanged(nameof(MaterialVm));
            this.RaisePropertyChanged(nameof(PlasmaGasVm));
            this.RaisePropertyChanged(nameof(ShieldGasVm));
            this.RaisePropertyChanged(nameof(PlasmaProcessVm));
            this.RaisePropertyChanged(nameof(LengthUnitsVm));
        }

        public void Dispose()
        {
            // Dispose(true) releases _cleanup, and the finalizer is then suppressed.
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
