/*
 * View model for the torch height control panel. It writes the user's manual offset to the THC HAL
 * component and sends the edge sensitivity modifier to a command handler. It shows the applied Z
 * offset and the torch voltage read back from the component. A menu group exposes the lockout,
 * enabled and edge lock signals. Values are synchronised once at construction and again on each
 * activation, when throttled subscriptions are attached for the lifetime of that activation.
 */
using Solsarel.Cnc.Machine.Io.Gui;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Factory;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Plasma.Gui
{
    public class PlasmaThcControlVm : VmBase
    {
        static double EDGE_VARIANCE = Math.Pow(10, 6);        // must be less than one millionth to be equal to 1

        public PlasmaThcControlVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IUnitDetailProvider unitProvider, UnitDetail machineLinearUnit,
            PlasmaThcHalComponent thcHalComponent, ICommandHandler<PlasmaThcEdgeModifierCommand> edgeModifierHandler, IFactory<MenuEntryVmBase, MenuVmFactoryArgs> menuVmFactory)
            : base(schedulerProvider, translator)
        {
            this.unitProvider_ = unitProvider ?? throw new System.ArgumentNullException(nameof(unitProvider));
            this.machineLinearUnit_ = machineLinearUnit ?? throw new System.ArgumentNullException(nameof(machineLinearUnit));
            this.thcHalComponent_ = thcHalComponent ?? throw new System.ArgumentNullException(nameof(thcHalComponent));
            this.edgeModifierHandler_ = edgeModifierHandler ?? throw new System.ArgumentNullException(nameof(edgeModifierHandler));

            Title = Translator.Translate("Torch Height Control");

            voltUnit_ = unitProvider_.GetUserUnit(UnitDetailType.Voltage);
            voltFormat_ = unitProvider.GetValueFormat(voltUnit_);
            
            // The manual offset is bounded to -10..10 and starts at 0; the edge modifier is
            // bounded to 0.1..10 and starts at 1, which is labelled Default.
            ManualOffsetVm = new TitledDoubleTextBoxVm(Translator.Translate("Manual Offset"), schedulerProvider, translator, -10, 10);
            ManualOffsetVm.SetValue(0);

            EdgeSensitivityModifierVm = new TitledDoubleTextBoxVm(Translator.Translate("Edge Sensitivity"), schedulerProvider, translator, 0.1, 10);
            EdgeSensitivityModifierVm.SetValue(1);

            AppliedOffsetVm = new TitledDoubleTextBoxVm(Translator.Translate("Applied Offset"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            // Display only; the range is unbounded because it mirrors whatever the component
            // reports.
            AppliedOffsetVm.UserInput.IsReadonly = true;

            MenuGroup group = new MenuGroup("thcControl");
            // Menu entries bind directly to component signals; the lockout entry is highlighted
            // while its signal is true.
            ThcLockoutMenuEntry thcLockoutMenuEntry = new ThcLockoutMenuEntry(schedulerProvider, thcHalComponent_.ThcLockout)
            {
                HighlightWhenTrue = true,
            };
            group.AddMenuItem(thcLockoutMenuEntry);

            BitInputMenuEntry thcEnabledMenuEntry = new BitInputMenuEntry(schedulerProvider, thcHalComponent_.ThcEnabled)
            {
                Title = "Enabled",
            };
            group.AddMenuItem(thcEnabledMenuEntry);

            ThcEdgeLockoutMenuEntry thcEdgeMenuEntry = new ThcEdgeLockoutMenuEntry(schedulerProvider, thcHalComponent_.ThcEdgeLock)
            {
                Title = "Edge",
            };
            group.AddMenuItem(thcEdgeMenuEntry);

            ThcMenuVm = new MenuGroupVm(SchedulerProvider, Translator, group, menuVmFactory);

            // The initial sync gives the view values before activation and sends the defaults
            // (offset 0, modifier 1) to the component.
            AssignUnits();
            AssignOutputs();
            UpdateInputs();

            // Each activation resyncs to pick up unit changes and values changed while inactive.
            // Subscriptions added to disposables end with the activation.
            this.WhenActivated(disposables =>
            {
                AssignUnits();
                AssignOutputs();
                UpdateInputs();
                ConnectOutputObservables(disposables);
                ConnectInputObservables(disposables);
            });
        }

        private void AssignUnits()
        {
            UnitDetail userLinearUnits = unitProvider_.GetUserUnit(UnitDetailType.Linear);
            ValueFormat linearFormat = unitProvider_.GetValueFormat(userLinearUnits);

            if (assignedLinearUnit_ == null)
                assignedLinearUnit_ = userLinearUnits;

            // Converts from machine linear units to the user's; for example, with a machine in
            // millimetres and a user in inches, the millimetre-to-inch factor is applied.
            AppliedOffsetVm.SetValue(thcHalComponent_.AppliedZOffset.Value * machineLinearUnit_.GetConversionTo(userLinearUnits));
            AppliedOffsetVm.SetDisplayUnits(userLinearUnits.Abbreviation);
            AppliedOffsetVm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);

            // Remembered so UpdateInputs converts with the same unit.
            assignedLinearUnit_ = userLinearUnits;
        }

        private void ConnectInputObservables(CompositeDisposable disposables)
        {
            // Throttle forwards a value only after 50 ms without a newer one, so bursts of HAL
            // updates collapse into the last value. ObserveOn moves the update to the UI
            // dispatcher.
            thcHalComponent_.AppliedZOffset.ValueObs
                .Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(x => AppliedOffsetVm.SetValue(x))
                .DisposeWith(disposables);

            // Each voltage stream reads the other signal's current value, so the display always
            // pairs the latest actual and target.
            thcHalComponent_.TorchVoltage.ValueObs
                .Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(x => UpdateVoltageString(thcHalComponent_.TorchVoltageTarget.Value, x))
                .DisposeWith(disposables);

            thcHalComponent_.TorchVoltageTarget.ValueObs
                .Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(x => UpdateVoltageString(x, thcHalComponent_.TorchVoltage.Value))
                .DisposeWith(disposables);
        }

        private void ConnectOutputObservables(CompositeDisposable disposables)
        {
            this.WatchVmValue(SchedulerProvider, x => x.ManualOffsetVm.UserInput.Value, offset =>
            {
                // User edits to the manual offset are written straight to the HAL component.
                thcHalComponent_.ManualTorchOffset.SetValue(offset);
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.EdgeSensitivityModifierVm.UserInput.Value, modifier =>
            {
                // The modifier goes through the command handler, and the sensitivity label is
                // refreshed afterwards.
                edgeModifierHandler_.Execute(new PlasmaThcEdgeModifierCommand(modifier));
                UpdateEdgeSensitivityRange();
            }, disposables);
        }

        private void UpdateInputs()
        {
            // Uses the unit from the last AssignUnits; before that, the machine unit itself is
            // used, which leaves the value unconverted.
            AppliedOffsetVm.SetValue(thcHalComponent_.AppliedZOffset.Value * machineLinearUnit_.GetConversionTo(assignedLinearUnit_ ?? machineLinearUnit_));
            UpdateVoltageString(thcHalComponent_.TorchVoltageTarget.Value, thcHalComponent_.TorchVoltage.Value);
        }

        private void UpdateEdgeSensitivityRange()
        {
            // The first match wins, and Default is tested before Normal so a value of 1 reads
            // Default. For example, 0.95 and 1.1 give Normal, 3 gives Low, 7 gives Lowest, 0.5
            // gives High and 0.2 gives Highest.
            if (EdgeSensitivityModifierVm.UserInput.Value.IsEqual(1, EDGE_VARIANCE))
                EdgeModifierSensitivityRange = Translator.Translate("Default");
            else if (EdgeSensitivityModifierVm.UserInput.Value >= 0.9 && EdgeSensitivityModifierVm.UserInput.Value <= 1.1)
                EdgeModifierSensitivityRange = Translator.Translate("Normal");
            else if (EdgeSensitivityModifierVm.UserInput.Value > 1.1 && EdgeSensitivityModifierVm.UserInput.Value <= 5)
                EdgeModifierSensitivityRange = Translator.Translate("Low");
            else if (EdgeSensitivityModifierVm.UserInput.Value > 5)
                EdgeModifierSensitivityRange = Translator.Translate("Lowest");
            else if (EdgeSensitivityModifierVm.UserInput.Value < 0.9 && EdgeSensitivityModifierVm.UserInput.Value >= 0.4)
                EdgeModifierSensitivityRange = Translator.Translate("High");
            else if(EdgeSensitivityModifierVm.UserInput.Value < 0.4)
                EdgeModifierSensitivityRange = Translator.Translate("Highest");
        }

        private void AssignOutputs()
        {
            // Pushes the current box values so the component and handler match the view after
            // construction or activation.
            thcHalComponent_.ManualTorchOffset.SetValue(ManualOffsetVm.UserInput.Value);
            edgeModifierHandler_.Execute(new PlasmaThcEdgeModifierCommand(EdgeSensitivityModifierVm.UserInput.Value));
            UpdateEdgeSensitivityRange();
        }

        private void UpdateVoltageString(double targetV, double actualV)
        {
            // Actual value first, target in parentheses; with a "0" format and "V" unit, actual
            // 118 and target 120 give "118V (120V)".
            VoltageDisplay = actualV.ToString(voltFormat_.BaseFormatString) + voltUnit_.Abbreviation + " (" + targetV.ToString(voltFormat_.BaseFormatString) + voltUnit_.Abbreviation + ")";
        }

        string voltageDisplay_;
        /// <summary>
        /// RaiseAndSetIfChanged notifies the view only when the string actually differs.
        /// </summary>
        public string VoltageDisplay { get => voltageDisplay_; private set => this.RaiseAndSetIfChanged(ref voltageDisplay_, value); }
        public string VoltageTitle { get => Translator.Translate("Voltage"); }

        string edgeModifierSensitivityRange_;
        public string EdgeModifierSensitivityRange { get => edgeModifierSensitivityRange_; private set => this.RaiseAndSetIfChanged(ref edgeModifierSensitivityRange_, value); }

        public TitledDoubleTextBoxVm AppliedOffsetVm { get; private set; }
        public TitledDoubleTextBoxVm ManualOffsetVm { get; private set; }

        public MenuGroupVm ThcMenuVm { get; private set; }
        public TitledDoubleTextBoxVm EdgeSensitivityModifierVm { get; private set; }

        private readonly IUnitDetailProvider unitProvider_;
        private readonly PlasmaThcHalComponent thcHalComponent_;
        private readonly ICommandHandler<PlasmaThcEdgeModifierCommand> edgeModifierHandler_;
        private readonly UnitDetail voltUnit_;
        private readonly ValueFormat voltFormat_;
        /// <summary>
        /// Null until the first AssignUnits call, then tracks the user linear unit last applied.
        /// </summary>
        private UnitDetail assignedLinearUnit_;
        private readonly UnitDetail machineLinearUnit_;
    }
}
