/*
 * Builds titled numeric and text sub-vms that display the active cut setting of an
 * IPlasmaTechSelectionProvider. CreateVms, called from the constructor, builds every sub-vm, gives
 * them unit labels and formats, and then fills values from the current selection. Length values on
 * the cut setting are rescaled from the selection's ActiveLinearUnits into assignedLinearUnit_,
 * the user's length unit, before they are shown. On each activation the length unit is read again
 * from UnitProvider and the values are refreshed, and later TechSelection changes trigger further
 * refreshes on the dispatcher scheduler. AssignLinearUnits must run before UpdateVms, because the
 * conversion target comes from it.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    /// <summary>
    /// This vm is used to generate a cut setting summary for active vm for input being watched.
    /// </summary>
    public class CutSettingSummaryVm : PlasmaTechSelectionVmBase
    {
        /// <summary>
        /// Only read from: its TechSelection is the data shown, and the property is watched for
        /// replacement.
        /// </summary>
        private readonly IPlasmaTechSelectionProvider consumableSelectionProvider_;

        // store the linear units assigned to vm
        private UnitDetail assignedLinearUnit_;

        /// <summary>
        /// Voltage and current keep the unit labels set in CreateVms and are shown unscaled. Only
        /// the length-based vms below are rescaled.
        /// </summary>
        public TitledDoubleTextBoxVm VoltageInputVm { get; private set; }
        public TitledDoubleTextBoxVm CurrentInputVm { get; private set; }
        public TitledDoubleTextBoxVm KerfWidthInputVm { get; private set; }
        public TitledDoubleTextBoxVm PierceHeightInputVm { get; private set; }

        // display in s
        public TitledDoubleTextBoxVm PierceDelayInputVm { get; private set; }
        public TitledDoubleTextBoxVm CutHeightInputVm { get; private set; }
        public TitledDoubleTextBoxVm CutFeedInputVm { get; private set; }
        public TitledDoubleTextBoxVm RapidHeightInputVm { get; private set; }
        public TitledDoubleTextBoxVm RPlaneHeightInputVm { get; private set; }
        /// <summary>
        /// Pressures are plain strings copied from the cut setting with no unit conversion or
        /// formatting.
        /// </summary>
        public TitledValueVm<string> PlasmaPressureVm { get; private set; }
        public TitledValueVm<string> ShieldPressureVm { get; private set; }

        public CutSettingSummaryVm(PlasmaTechSelectionVmCommonServices commonServices,
            IPlasmaTechSelectionProvider consumableSelectionProvider)
            : base(commonServices)
        {
            consumableSelectionProvider_ = consumableSelectionProvider ??
                                           throw new ArgumentNullException(nameof(consumableSelectionProvider));
            // Built in the constructor, so the bound properties are non-null before any
            // activation.
            CreateVms();

            // Reading the length unit again on each activation lets a changed user unit take
            // effect the next time the view is shown. The subscription below is disposed on
            // deactivation.
            this.WhenActivated(disposables =>
            {
                // assign the vm linear units
                AssignLinearUnits();

                // update the vms
                UpdateVms(consumableSelectionProvider_.TechSelection);

                // watch selection
                this.WhenAnyValue(x => x.consumableSelectionProvider_.TechSelection)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(selection =>
                    {
                        // ignore if there are no active linear units
                        if (selection?.ActiveLinearUnits == null)
                        {
                            // UpdateVms reads ActiveLinearUnits without a null check to compute
                            // the conversion. Selections that lack it are therefore skipped, and
                            // the last shown values stay.
                            return;
                        }

                        UpdateVms(selection);
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// This method will use the default unit type to provide a summary in the desired units.
        /// </summary>
        public void AssignLinearUnits()
        {
            // GetUserUnit supplies the display length unit, and its value format is shared by
            // every length field, so they all show the same precision.
            var defaultUnit = UnitProvider.GetUserUnit(UnitDetailType.Length);
            var valFormat = UnitProvider.GetValueFormat(defaultUnit);
            KerfWidthInputVm.SetDisplayUnits(defaultUnit.Abbreviation);
            KerfWidthInputVm.SetValueFormat(valFormat.BaseFormatString, valFormat.BasePrecision);
            PierceHeightInputVm.SetDisplayUnits(defaultUnit.Abbreviation);
            PierceHeightInputVm.SetValueFormat(valFormat.BaseFormatString, valFormat.BasePrecision);
            CutHeightInputVm.SetDisplayUnits(defaultUnit.Abbreviation);
            CutHeightInputVm.SetValueFormat(valFormat.BaseFormatString, valFormat.BasePrecision);
            // Feed is a length per minute, so it takes the length abbreviation plus /min and is
            // shown as a whole number through F0 and precision 0. Applying the same linear factor
            // in UpdateVms holds because the per-minute part does not change.
            CutFeedInputVm.SetDisplayUnits(defaultUnit.Abbreviation + "/min");
            CutFeedInputVm.SetValueFormat("F0", 0);
            RapidHeightInputVm.SetDisplayUnits(defaultUnit.Abbreviation);
            RapidHeightInputVm.SetValueFormat(valFormat.BaseFormatString, valFormat.BasePrecision);
            RPlaneHeightInputVm.SetDisplayUnits(defaultUnit.Abbreviation);
            RPlaneHeightInputVm.SetValueFormat(valFormat.BaseFormatString, valFormat.BasePrecision);
            // Stored last. UpdateVms uses it as the conversion target, so shown values move to the
            // new unit only when UpdateVms runs again.
            assignedLinearUnit_ = defaultUnit;
        }

        /// <summary>
        /// Called once from the constructor. It ends by assigning length units and then loading the
        /// current selection, so the summary has values before the first activation.
        /// </summary>
        private void CreateVms()
        {
            // assign vms
            var units = UnitProvider.GetAvailableUnits();

            // First throws InvalidOperationException if UnitProvider offers no voltage unit, which
            // fails construction. The same holds for the current and seconds lookups below.
            var voltageUnit = units.First(u => u.UnitType == UnitDetailType.Voltage);
            var voltageValFormat = UnitProvider.GetValueFormat(voltageUnit);
            VoltageInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Voltage"), SchedulerProvider, Translator,
                0, 400);
            VoltageInputVm.SetDisplayUnits(voltageUnit.Abbreviation);
            VoltageInputVm.SetValueFormat(voltageValFormat.BaseFormatString, voltageValFormat.BasePrecision);

            var currentUnit = units.First(u => u.UnitType == UnitDetailType.Current);
            var currentValFormat = UnitProvider.GetValueFormat(currentUnit);
            CurrentInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Current"), SchedulerProvider, Translator,
                0, 500);
            CurrentInputVm.SetDisplayUnits(currentUnit.Abbreviation);
            CurrentInputVm.SetValueFormat(currentValFormat.BaseFormatString, currentValFormat.BasePrecision);

            KerfWidthInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Kerf"), SchedulerProvider, Translator, 0,
                double.MaxValue);
            PierceHeightInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Pierce Height"), SchedulerProvider,
                Translator, 0, double.MaxValue);

            // Picks the time unit whose abbreviation is s, compared without regard to case, so
            // pierce delay is labelled in seconds.
            var secUnit = units.First(u => string.Equals(u.Abbreviation, "s", StringComparison.InvariantCultureIgnoreCase) &&
                                           u.UnitType == UnitDetailType.Time);
            var secValFormat = UnitProvider.GetValueFormat(secUnit);
            PierceDelayInputVm =
                new TitledDoubleTextBoxVm(Translator.Translate("Pierce Delay"), SchedulerProvider, Translator, 0, 60);
            PierceDelayInputVm.SetDisplayUnits(secUnit.Abbreviation);
            // Pierce delay uses the fine format and precision of the seconds unit rather than the
            // base ones used elsewhere.
            PierceDelayInputVm.SetValueFormat(secValFormat.FineFormatString, secValFormat.FinePrecision);

            CutHeightInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Cut Height"), SchedulerProvider,
                Translator, 0, double.MaxValue);
            CutFeedInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Cut Feed"), SchedulerProvider, Translator,
                0, double.MaxValue);
            RapidHeightInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Rapid Height"), SchedulerProvider,
                Translator, 0, double.MaxValue);
            RPlaneHeightInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Fast Probe Height"), SchedulerProvider,
                Translator, 0, double.MaxValue);

            // plasma pressure
            PlasmaPressureVm = new TitledValueVm<string> { Title = Translator.Translate("Plasma Pressure") };
            ShieldPressureVm = new TitledValueVm<string> { Title = Translator.Translate("Shield Pressure") };

            // init linear units
            AssignLinearUnits();

            // init values
            UpdateVms(consumableSelectionProvider_.TechSelection);
        }

        private void UpdateVms(PlasmaTechSelectionState state)
        {
            // With no active cut setting nothing is written, so the fields keep their previous
            // values rather than being cleared.
            if (state?.ActiveCutSetting == null)
            {
                return;
            }

            // assign watched data
            var activeCutSetting = state.ActiveCutSetting;

            // calc conversion between linear units of vm and the active units
            var activeUnitConversion = state.ActiveLinearUnits.GetConversionTo(assignedLinearUnit_);
            // Voltage, current, pierce delay and both pressures are copied as they are; only the
            // lengths and the feed are multiplied by the conversion factor. For example, with a
            // factor of 2, a stored kerf of 1.5 shows as 3 and a cut feed of 100 shows as 200.
            VoltageInputVm.SetValue(activeCutSetting.Voltage);
            CurrentInputVm.SetValue(activeCutSetting.Current);
            PierceDelayInputVm.SetValue(activeCutSetting.PierceDelay);
            ShieldPressureVm.Value = activeCutSetting.ShieldPressure;
            PlasmaPressureVm.Value = activeCutSetting.PlasmaPressure;
            KerfWidthInputVm.SetValue(activeCutSetting.Kerf * activeUnitConversion);
            PierceHeightInputVm.SetValue(activeCutSetting.PierceHeight * activeUnitConversion);
            CutHeightInputVm.SetValue(activeCutSetting.CutHeight * activeUnitConversion);
            CutFeedInputVm.SetValue(activeCutSetting.CutFeed * activeUnitConversion);
            RapidHeightInputVm.SetValue(activeCutSetting.RapidHeight * activeUnitConversion);
            RPlaneHeightInputVm.SetValue(activeCutSetting.RPlane * activeUnitConversion);
        }
    }
}
