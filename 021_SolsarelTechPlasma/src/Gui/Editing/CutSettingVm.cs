/*
 * Turns one cut setting into an editable grid row. Each numeric field gets its own text box view
 * model with a minimum of zero and a display format taken from a unit looked up by abbreviation,
 * while the two pressures are plain strings. The constructor sets up one watch per field, so any
 * edit replaces Model with a new CutSetting copied from the old one with only that field changed.
 * AssignModel and UpdateVms work the other way, pushing a model's values into the editors. Every
 * watch first compares against Model and returns on a match, so pushing values in does not build
 * another model.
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

using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using ReactiveUI;
using static Solsarel.Core.Gui.EditableExtensions;

#endregion //Using Directives

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    //====================================================================================================
    public class CutSettingVm : PlasmaTechEditableVmBase<CutSetting>, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set by the first Dispose(bool) call, so any later call does nothing.
        /// </summary>
        private bool                _disposed;
        /// <summary>
        /// Every watch set up in the constructor is given this, and Dispose(bool) releases it.
        /// </summary>
        private readonly CompositeDisposable _cleanup;

        /// <summary>
        /// Backing field for IdVm. Only UpdateVms writes it, through the private setter.
        /// </summary>
        private int                 idVm_;
        /// <summary>
        /// Pressures are kept as raw strings, the same type CutSetting stores them in.
        /// </summary>
        private string              plasmaPressureVm_;
        private string              shieldPressureVm_;

        #endregion //Fields

        #region Constructors

        public CutSettingVm(PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            _cleanup = new CompositeDisposable();

            // Copies the model the base already holds into the view properties; UpdateVms skips a
            // null model.
            UpdateVms(Model);

            // inFormat formats the length fields, including thickness. velFormat is used for
            // VoltageVm and ampFormat for CurrentVm.
            var inUnit  = UnitDetailProvider.GetUnitByAbbreviation("in");
            var inFormat= UnitDetailProvider.GetValueFormat(inUnit);

            var velUnit = UnitDetailProvider.GetUnitByAbbreviation("v");
            var velFormat=UnitDetailProvider.GetValueFormat(velUnit);

            var ampUnit = UnitDetailProvider.GetUnitByAbbreviation("a");
            var ampFormat=UnitDetailProvider.GetValueFormat(ampUnit);

            // Every watch below follows the same pattern. It compares the new value with the
            // matching Model field and returns on a match. Otherwise it builds a new CutSetting
            // that copies all fifteen constructor arguments from Model except the one being
            // edited, and keeps Revision unchanged.
            this.WatchVmValue(SchedulerProvider, vm => vm.IdVm, id =>
                {
                    // This early return breaks the loop: when UpdateVms sets IdVm from the model,
                    // the watch fires with the same id and stops here.
                    if (id == Model.Id)
                    {
                        return;
                    }

                    // The argument order must follow the CutSetting constructor exactly. Swapping
                    // two doubles would still compile and would quietly move a value into the
                    // wrong field.
                    Model = new CutSetting(id, Model.Revision, Model.MaterialThickness, Model.Quality, Model.PierceHeight,
                        Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf, Model.RapidHeight,
                        Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // MaterialThicknessVm        
            MaterialThicknessVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                                      {MinValue = 0.0d};
            // Thickness uses the unit's fine format and precision; the other length editors use
            // the base format.
            MaterialThicknessVm.SetValueFormat(inFormat.FineFormatString, inFormat.FinePrecision);
            // The editor is activated before its Value is watched below.
            MaterialThicknessVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, vm => vm.MaterialThicknessVm.Value, thick =>
                {
                    // The comparison uses the CutSetting.CUT_EQUALITY_SCALED_VARIANCE tolerance
                    // instead of exact equality, so a value inside that tolerance keeps the
                    // current model. Suppose Model.MaterialThickness is 0.25 and the user enters a
                    // value outside the tolerance. The result is a new CutSetting with that
                    // thickness in the third argument and the other fourteen arguments copied from
                    // the old one.
                    if (thick.IsEqual(Model.MaterialThickness, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    Model = new CutSetting(Model.Id, Model.Revision, thick, Model.Quality, Model.PierceHeight,
                        Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf, Model.RapidHeight,
                        Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // QualityVm        
            QualityVm = new IntInputTextBoxVm(SchedulerProvider, Translator)
                            {MinValue = 0};
            // Quality is an integer editor with no value format. Its watch compares with exact
            // equality, because integers need no tolerance.
            QualityVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, vm => vm.QualityVm.Value, qual =>
                {
                    if (qual == Model.Quality)
                    {
                        return;
                    }

                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, qual, Model.PierceHeight,
                        Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf, Model.RapidHeight,
                        Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // PierceHeightVm        
            PierceHeightVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                                      {MinValue = 0.0d};
            // Pierce height is a length, so it shows in the inch base format.
            PierceHeightVm.SetValueFormat(inFormat.BaseFormatString, inFormat.BasePrecision);
            PierceHeightVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, vm => vm.PierceHeightVm.Value, pheight =>
                {
                    if (pheight.IsEqual(Model.PierceHeight, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality, pheight,
                        Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf, Model.RapidHeight,
                        Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // PierceDelayVm        
            PierceDelayVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                                      {MinValue = 0.0d};
            // F2 is the standard .NET fixed-point format, so the pierce delay shows two decimals
            // (1.5 displays as 1.50) rather than a unit-based format.
            PierceDelayVm.SetValueFormat("F2", 2);
            PierceDelayVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, vm => vm.PierceDelayVm.Value, pdel =>
                {
                    if (pdel.IsEqual(Model.PierceDelay, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    // Here the new value goes in the sixth argument, right after PierceHeight.
                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, pdel, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf,
                        Model.RapidHeight, Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // CutHeightVm        
            CutHeightVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                                      {MinValue = 0.0d};
            CutHeightVm.SetValueFormat(inFormat.BaseFormatString, inFormat.BasePrecision);
            CutHeightVm.Activator.Activate();

            // Cut height replaces the seventh argument; the rest come from Model.
            this.WatchVmValue(SchedulerProvider, vm => vm.CutHeightVm.Value, cheight =>
                {
                    if (cheight.IsEqual(Model.CutHeight, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, Model.PierceDelay, cheight, Model.CutFeed, Model.Voltage, Model.Kerf,
                        Model.RapidHeight, Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // CutFeedVm        
            CutFeedVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                            {MinValue = 0.0d};
            CutFeedVm.SetValueFormat(inFormat.BaseFormatString, inFormat.BasePrecision);
            CutFeedVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, vm => vm.CutFeedVm.Value, cfeed =>
                {
                    if (cfeed.IsEqual(Model.CutFeed, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, Model.PierceDelay, Model.CutHeight, cfeed, Model.Voltage, Model.Kerf,
                        Model.RapidHeight, Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // VoltageVm        
            VoltageVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                            {MinValue = 0.0d};
            // Voltage takes its format from velFormat, not from the length unit.
            VoltageVm.SetValueFormat(velFormat.BaseFormatString, velFormat.BasePrecision);
            VoltageVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, vm => vm.VoltageVm.Value, volt =>
                {
                    if (volt.IsEqual(Model.Voltage, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    // The new voltage goes in the ninth argument, between CutFeed and Kerf.
                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, Model.PierceDelay, Model.CutHeight, Model.CutFeed, volt, Model.Kerf,
                        Model.RapidHeight, Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // KerfVm        
            KerfVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                         {MinValue = 0.0d};
            KerfVm.SetValueFormat(inFormat.BaseFormatString, inFormat.BasePrecision);
            KerfVm.Activator.Activate();

            // Kerf replaces the tenth argument; the rest are copied from Model.
            this.WatchVmValue(SchedulerProvider, vm => vm.KerfVm.Value, kerf =>
                {
                    if (kerf.IsEqual(Model.Kerf, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, kerf,
                        Model.RapidHeight, Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // RapidHeightVm        
            RapidHeightVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                                {MinValue = 0.0d};
            RapidHeightVm.SetValueFormat(inFormat.BaseFormatString, inFormat.BasePrecision);
            RapidHeightVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, vm => vm.RapidHeightVm.Value, rheight =>
                {
                    if (rheight.IsEqual(Model.RapidHeight, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    // Rapid height goes in the eleventh argument, just before RPlane.
                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf,
                        rheight, Model.RPlane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // RPlaneVm        
            RPlaneVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                            {MinValue = 0.0d};
            RPlaneVm.SetValueFormat(inFormat.BaseFormatString, inFormat.BasePrecision);
            RPlaneVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, vm => vm.RPlaneVm.Value, rplane =>
                {
                    if (rplane.IsEqual(Model.RPlane, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    // RPlane goes in the twelfth argument, just before Current.
                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf,
                        Model.RapidHeight, rplane, Model.Current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // CurrentVm        
            CurrentVm = new DoubleTextBoxVm(SchedulerProvider, Translator)
                            {MinValue = 0.0d};
            // Current takes its format from ampFormat.
            CurrentVm.SetValueFormat(ampFormat.BaseFormatString, ampFormat.BasePrecision);
            CurrentVm.Activator.Activate();

            this.WatchVmValue(SchedulerProvider, vm => vm.CurrentVm.Value, current =>
                {
                    if (current.IsEqual(Model.Current, CutSetting.CUT_EQUALITY_SCALED_VARIANCE))
                    {
                        return;
                    }

                    // Current replaces the thirteenth argument, which leaves the two pressures
                    // last.
                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf,
                        Model.RapidHeight, Model.RPlane, current, Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // PlasmaPressureVm
            this.WatchVmValue(SchedulerProvider, vm => vm.PlasmaPressureVm, ppres =>
                {
                    // The pressures have no editor view model. They are watched as whole strings
                    // and compared with ordinal string equality, so a change of case counts as an
                    // edit.
                    if (ppres == Model.PlasmaPressure)
                    {
                        return;
                    }

                    // A null entry falls back to the current plasma pressure through ??, so this
                    // path never writes null in place of an existing pressure.
                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf,
                        Model.RapidHeight, Model.RPlane, Model.Current, ppres ?? Model.PlasmaPressure, Model.ShieldPressure);
                }, _cleanup);

            // ShieldPressureVm
            this.WatchVmValue(SchedulerProvider, vm => vm.ShieldPressureVm, spres =>
                {
                    if (spres == Model.ShieldPressure)
                    {
                        return;
                    }

                    // Shield pressure is the last constructor argument. A null entry keeps the
                    // current value.
                    Model = new CutSetting(Model.Id, Model.Revision, Model.MaterialThickness, Model.Quality,
                        Model.PierceHeight, Model.PierceDelay, Model.CutHeight, Model.CutFeed, Model.Voltage, Model.Kerf,
                        Model.RapidHeight, Model.RPlane, Model.Current, Model.PlasmaPressure, spres ?? Model.ShieldPressure);
                }, _cleanup);
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// The id binds directly to this int. Its setter is private, so only UpdateVms changes it.
        /// </summary>
        [GridBinding("Id", nameof(IdVm), true)]
        public int IdVm
        {
            get
            {
                return idVm_;
            }
            private set
            {
                this.RaiseAndSetIfChanged(ref idVm_, value);
            }
        }

        /// <summary>
        /// The column binds through a dotted path to the editor's DisplayValue, not to the editor
        /// itself. The editor properties are get-only and set once in the constructor.
        /// </summary>
        [GridBinding("Material Thickness", "MaterialThicknessVm.DisplayValue", false)]
        public DoubleTextBoxVm MaterialThicknessVm { get; }

        [GridBinding("Quality", "QualityVm.DisplayValue", false)]
        public IntInputTextBoxVm QualityVm { get; }

        [GridBinding("Pierce Height", "PierceHeightVm.DisplayValue", false)]
        public DoubleTextBoxVm PierceHeightVm { get; }

        [GridBinding("Pierce Delay", "PierceDelayVm.DisplayValue", false)]
        public DoubleTextBoxVm PierceDelayVm { get; }

        [GridBinding("Cut Height", "CutHeightVm.DisplayValue", false)]
        public DoubleTextBoxVm CutHeightVm { get; }

        [GridBinding("Cut Feed", "CutFeedVm.DisplayValue", false)]
        public DoubleTextBoxVm CutFeedVm { get; }

        [GridBinding("Voltage", "VoltageVm.DisplayValue", false)]
        public DoubleTextBoxVm VoltageVm { get; }

        [GridBinding("Kerf", "KerfVm.DisplayValue", false)]
        public DoubleTextBoxVm KerfVm { get; }

        [GridBinding("Rapid Height", "RapidHeightVm.DisplayValue", false)]
        public DoubleTextBoxVm RapidHeightVm { get; }

        /// <summary>
        /// The column title differs from the property name, because the grid shows RPlane as Fast
        /// Probe Height.
        /// </summary>
        [GridBinding("Fast Probe Height", "RPlaneVm.DisplayValue", false)]
        public DoubleTextBoxVm RPlaneVm { get; }

        [GridBinding("Current", "CurrentVm.DisplayValue", false)]
        public DoubleTextBoxVm CurrentVm { get; }

        /// <summary>
        /// Unlike the numeric columns, the pressure columns bind straight to string properties.
        /// </summary>
        [GridBinding("Plasma Pressure", nameof(PlasmaPressureVm), false)]
        public string PlasmaPressureVm
        {
            get
            {
                return plasmaPressureVm_;
            }
            set
            {
                // RaiseAndSetIfChanged raises only when the value differs, and that notification
                // is what reaches the plasma pressure watch.
                this.RaiseAndSetIfChanged(ref plasmaPressureVm_, value);
            }
        }

        [GridBinding("Shield Pressure", nameof(ShieldPressureVm), false)]
        public string ShieldPressureVm
        {
            get
            {
                return shieldPressureVm_;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref shieldPressureVm_, value);
            }
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// A null model is rejected. After the base stores the model, UpdateVms pushes its values
        /// into every editor, and each watch then compares against Model and returns when it
        /// matches.
        /// </summary>
        public override void AssignModel(CutSetting model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            base.AssignModel(model);

            UpdateVms(model);
        }

        /// <summary>
        /// A null model leaves every view property unchanged. Example: for a model whose Kerf is
        /// 0.06, KerfVm.SetValue(0.06) changes the editor's Value. The kerf watch then compares
        /// 0.06 with Model.Kerf and, on a match, returns without building a new CutSetting.
        /// </summary>
        private void UpdateVms(CutSetting model)
        {
            if (model != null)
            {
                IdVm = model.Id;

                MaterialThicknessVm.SetValue(model.MaterialThickness);
                QualityVm.SetValue(model.Quality);
                PierceHeightVm.SetValue(model.PierceHeight);
                PierceDelayVm.SetValue(model.PierceDelay);
                CutHeightVm.SetValue(model.CutHeight);
                CutFeedVm.SetValue(model.CutFeed);
                VoltageVm.SetValue(model.Voltage);
                KerfVm.SetValue(model.Kerf);
                RapidHeightVm.SetValue(model.RapidHeight);
                RPlaneVm.SetValue(model.RPlane);
                CurrentVm.SetValue(model.Current);

                // The pressures are plain strings, so they are assigned directly rather than
                // through an editor's SetValue.
                PlasmaPressureVm = model.PlasmaPressure;
                ShieldPressureVm = model.ShieldPressure;
            }
        }

        public void Dispose()
        {
            // Dispose(true) releases _cleanup and ends the field watches, and the finalizer is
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
