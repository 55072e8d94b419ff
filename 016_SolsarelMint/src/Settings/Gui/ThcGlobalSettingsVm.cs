/*
 * Edits the global torch height control parameters by exposing each one as a titled field view
 * model, keeping the plasma HAL component and the settings object in step with user edits. On each
 * activation, UpdateVms copies the HAL component's current values into the fields.
 * ConnectOutputObservables then watches the user input of each editable field and writes every new
 * value to the matching HAL pin and settings property. Linear gain and offset are only shown: they
 * are read-only, loaded from the HAL component and never written back. Toggling software arc okay
 * also locks or unlocks its voltage and time fields.
 */
using Solsarel.Cnc.Plasma;
using Solsarel.Core.Gui;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Machine.Jogging.Gui;

namespace Solsarel.Mint.Settings.Gui
{
    /// <summary>
    /// Settings page view model. Title and the field view models are built once in the constructor,
    /// while their values are loaded and watched on each activation.
    /// </summary>
    public class ThcGlobalSettingsVm : VmBase, ISettingsVm
    {
        /// <summary>
        /// Used only in the constructor, to look up the user's voltage unit and its display format.
        /// </summary>
        private readonly Solsarel.Core.Units.IUnitDetailProvider unitProvider_;
        /// <summary>
        /// Both the source of the initial field values and the first target of every edit.
        /// </summary>
        private readonly PlasmaThcSettingsHalComponent thcHalComponent_;
        /// <summary>
        /// Receives the same edited values as the HAL component.
        /// </summary>
        private readonly ThcGlobalSettings settings_;

        public TitledDoubleTextBoxVm PlasmaDivisorVm { get; }
        public TitledDoubleTextBoxVm CorrectionKpVm { get; }
        public TitledDoubleTextBoxVm CorrectionKdVm { get; private set; }
        public TitledDoubleTextBoxVm VelocityToleranceVm { get; private set; }
        public TitledDoubleTextBoxVm SamplingVelocityThresholdVm { get; private set; }
        public TitledDoubleTextBoxVm VoltageToleranceVm { get; private set; }
        public TitledValueVm<bool> EnableSamplingVm { get; private set; }

        /// <summary>
        /// Software arc okay group: the enable flag controls whether the voltage and time fields
        /// below can be edited.
        /// </summary>
        public TitledValueVm<bool> EnableSoftArcOkayVm { get; private set; }
        public TitledDoubleTextBoxVm SoftArcOkayVoltageVm { get; private set; }
        public TitledIntTextBoxVm SoftArcOkayMsVm { get; private set; }
        public TitledIntTextBoxVm FlameoutMsVm { get; private set; }

        /// <summary>
        /// Display-only values with no watcher in ConnectOutputObservables.
        /// </summary>
        public TitledDoubleTextBoxVm LinearGainVm { get; }
        public TitledDoubleTextBoxVm OffsetVm { get; }


        public ThcGlobalSettingsVm(Solsarel.Core.Reactive.ISchedulerProvider schedulerProvider, Solsarel.Core.Translation.ITranslationProvider translator, Solsarel.Core.Units.IUnitDetailProvider unitProvider, PlasmaThcSettingsHalComponent thcHalComponent, 
            ThcGlobalSettings settings) : base(schedulerProvider, translator)
        {
            // Each dependency is required; a null argument throws ArgumentNullException before any
            // field view model is built.
            unitProvider_ = unitProvider ?? throw new ArgumentNullException(nameof(unitProvider));
            thcHalComponent_ = thcHalComponent ?? throw new ArgumentNullException(nameof(thcHalComponent));
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            Title = Translator.Translate("Automatic Torch Height Control");
            
            Solsarel.Core.Units.UnitDetail voltageUnit = unitProvider_.GetUserUnit(Solsarel.Core.Units.UnitDetailType.Voltage);
            Solsarel.Core.Units.ValueFormat voltageFormat = unitProvider_.GetValueFormat(voltageUnit);

            // Constructed with the full double range, then narrowed on UserInput to 0 through 1
            // and shown with two decimals, so 0.5 displays as 0.50.
            VelocityToleranceVm = new TitledDoubleTextBoxVm(Translator.Translate("Velocity Tolerance"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            VelocityToleranceVm.UserInput.MaxValue = 1;
            VelocityToleranceVm.UserInput.MinValue = 0;
            VelocityToleranceVm.SetValueFormat("F2", 2);

            SamplingVelocityThresholdVm = new TitledDoubleTextBoxVm(Translator.Translate("Sampling Velocity Threshold"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            SamplingVelocityThresholdVm.UserInput.MaxValue = 1;
            SamplingVelocityThresholdVm.UserInput.MinValue = 0;
            SamplingVelocityThresholdVm.SetValueFormat("F2", 2);

            // Only a lower bound of 0. The text shows the user's voltage abbreviation, with the
            // format and precision the unit provider gives for that unit.
            VoltageToleranceVm = new TitledDoubleTextBoxVm(Translator.Translate("Voltage Tolerance"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            VoltageToleranceVm.SetDisplayUnits(voltageUnit.Abbreviation);
            VoltageToleranceVm.UserInput.MinValue = 0;
            VoltageToleranceVm.SetValueFormat(voltageFormat.BaseFormatString, voltageFormat.BasePrecision);

            // Gains use eight decimals so that small values such as 0.00012345 stay visible
            // instead of rounding to 0.
            CorrectionKpVm = new TitledDoubleTextBoxVm(Translator.Translate("Kp"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            CorrectionKpVm.UserInput.MinValue = 0;
            CorrectionKpVm.SetValueFormat("F8", 8);

            CorrectionKdVm = new TitledDoubleTextBoxVm(Translator.Translate("Kd"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            CorrectionKdVm.UserInput.MinValue = 0;
            CorrectionKdVm.SetValueFormat("F8", 8);

            PlasmaDivisorVm = new TitledDoubleTextBoxVm(Translator.Translate("Plasma Divisor"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            PlasmaDivisorVm.UserInput.MinValue = 0;
            PlasmaDivisorVm.SetValueFormat("F1", 1);

            // Ten decimals and read-only, so the user can inspect the value but not edit it.
            LinearGainVm = new TitledDoubleTextBoxVm(Translator.Translate("Linear Gain"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            LinearGainVm.SetValueFormat("F10", 10);
            LinearGainVm.UserInput.IsReadonly = true;

            OffsetVm = new TitledDoubleTextBoxVm(Translator.Translate("Offset"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            OffsetVm.SetDisplayUnits(voltageUnit.Abbreviation);
            OffsetVm.SetValueFormat("F10", 10);
            OffsetVm.UserInput.IsReadonly = true;

            // Plain boolean field rather than a text box, so it is set through Value instead of
            // SetValue.
            EnableSamplingVm = new TitledValueVm<bool>()
            {
                Title = Translator.Translate("Enable Voltage Sampling")
            };

            EnableSoftArcOkayVm = new TitledValueVm<bool>()
            {
                Title = Translator.Translate("Enable Software Arc Okay")
            };

            SoftArcOkayVoltageVm = new TitledDoubleTextBoxVm(Translator.Translate("Soft Arc Okay Voltage"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            SoftArcOkayVoltageVm.UserInput.MinValue = 0;
            SoftArcOkayVoltageVm.SetValueFormat("F1", 1);

            // Integer milliseconds bounded below at 0. The constructor range of int.MinValue to
            // int.MaxValue is narrowed by UserInput.
            SoftArcOkayMsVm =  new TitledIntTextBoxVm(Translator.Translate("Soft Arc Okay Time"), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
            SoftArcOkayMsVm.UserInput.MinValue = 0;
            SoftArcOkayMsVm.SetDisplayUnits("ms");

            FlameoutMsVm = new TitledIntTextBoxVm(Translator.Translate("Flameout Detect Time"), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
            FlameoutMsVm.UserInput.MinValue = 0;
            FlameoutMsVm.SetDisplayUnits("ms");

            // Loading runs before the watchers are connected, so the fields already hold the HAL
            // values when writes to the HAL component begin. Both steps are redone on each
            // activation, and the watchers are disposed on deactivation.
            this.WhenActivated(disposables =>
            {
                UpdateVms();

                //Start returning values.
                ConnectOutputObservables(disposables);
            });
        }

        /// <summary>
        /// Pulls every value, including the read-only gain and offset, from the HAL component into
        /// the fields, overwriting whatever the fields held from an earlier activation.
        /// </summary>
        private void UpdateVms()
        {
            PlasmaDivisorVm.SetValue(thcHalComponent_.PlasmaDivisor.Value);
            CorrectionKpVm.SetValue(thcHalComponent_.CorrectionKp.Value);
            CorrectionKdVm.SetValue(thcHalComponent_.CorrectionKd.Value);
            VelocityToleranceVm.SetValue(thcHalComponent_.VelocityTolerance.Value);
            SamplingVelocityThresholdVm.SetValue(thcHalComponent_.SamplingVelocityThreshold.Value);
            VoltageToleranceVm.SetValue(thcHalComponent_.VoltageTolerance.Value);
            EnableSamplingVm.Value = thcHalComponent_.EnableSampling.Value;
            EnableSoftArcOkayVm.Value = thcHalComponent_.EnableSoftArcOkay.Value;
            SoftArcOkayMsVm.SetValue(thcHalComponent_.SoftArcOkayMs.Value);
            SoftArcOkayVoltageVm.SetValue(thcHalComponent_.SoftArcOkayVoltage.Value);
            FlameoutMsVm.SetValue(thcHalComponent_.FlameoutMs.Value);
            LinearGainVm.SetValue(thcHalComponent_.LinearGain.Value);
            OffsetVm.SetValue(thcHalComponent_.Offset.Value);
        }

        /// <summary>
        /// Each watcher is given SchedulerProvider, writes the new value to the HAL pin first and
        /// then to settings_, and is tied to disposables so it stops on deactivation.
        /// </summary>
        private void ConnectOutputObservables(CompositeDisposable disposables)
        {
            this.WatchVmValue(SchedulerProvider, vm => vm.VelocityToleranceVm.UserInput.Value, x =>
                {
                    thcHalComponent_.VelocityTolerance.SetValue(x);
                    settings_.VelocityTolerance = x;
                }, disposables);

            this.WatchVmValue(SchedulerProvider, vm => vm.SamplingVelocityThresholdVm.UserInput.Value, x =>
            {
                thcHalComponent_.SamplingVelocityThreshold.SetValue(x);
                settings_.SamplingVelocityThreshold = x;
            }, disposables);

            this.WatchVmValue(SchedulerProvider, vm => vm.VoltageToleranceVm.UserInput.Value, x =>
            {
                thcHalComponent_.VoltageTolerance.SetValue(x);
                settings_.VoltageTolerance = x;
            }, disposables);

            this.WatchVmValue(SchedulerProvider, vm => vm.CorrectionKpVm.UserInput.Value, x =>
            {
                thcHalComponent_.CorrectionKp.SetValue(x);
                settings_.CorrectionKp = x;
            }, disposables);

            this.WatchVmValue(SchedulerProvider, vm => vm.CorrectionKdVm.UserInput.Value, x =>
            {
                thcHalComponent_.CorrectionKd.SetValue(x);
                settings_.CorrectionKd = x;
            }, disposables);

            this.WatchVmValue(SchedulerProvider, vm => vm.PlasmaDivisorVm.UserInput.Value, x =>
            {
                thcHalComponent_.PlasmaDivisor.SetValue(x);
                settings_.PlasmaDivisor = x;
            }, disposables);

            // The checkbox value goes to EnableSampling on the HAL component but is stored under
            // AutoSampleVoltage in settings.
            this.WatchVmValue(SchedulerProvider, vm => vm.EnableSamplingVm.Value, x =>
            {
                thcHalComponent_.EnableSampling.SetValue(x);
                settings_.AutoSampleVoltage = x;
            }, disposables);

            this.WatchVmValue(SchedulerProvider, vm => vm.EnableSoftArcOkayVm.Value, x =>
            {
                thcHalComponent_.EnableSoftArcOkay.SetValue(x);
                settings_.EnableSoftArcOkay = x;

                // The fields are locked when the flag is off: x false sets IsReadonly true on
                // both, and x true unlocks them. This runs on every change, so the lock follows
                // the checkbox.
                SoftArcOkayMsVm.UserInput.IsReadonly = !x;
                SoftArcOkayVoltageVm.UserInput.IsReadonly = !x;
            }, disposables);

            this.WatchVmValue(SchedulerProvider, vm => vm.SoftArcOkayMsVm.UserInput.Value, x =>
            {
                thcHalComponent_.SoftArcOkayMs.SetValue(x);
                settings_.SoftArcOkayMs = x;
            }, disposables);

            this.WatchVmValue(SchedulerProvider, vm => vm.SoftArcOkayVoltageVm.UserInput.Value, x =>
            {
                thcHalComponent_.SoftArcOkayVoltage.SetValue(x);
                settings_.SoftArcOkayVoltage = x;
            }, disposables);

            // Flameout time is passed on as an int, in the milliseconds unit shown on the field.
            this.WatchVmValue(SchedulerProvider, vm => vm.FlameoutMsVm.UserInput.Value, x =>
            {
                thcHalComponent_.FlameoutMs.SetValue(x);
                settings_.FlameoutMs = x;
            }, disposables);
        }




    }
}
