/*
 * View model for editing one lifter's configuration: index, enabled flag, center position and the
 * positive and negative deadband offsets. It starts with a default config in the user's linear
 * unit. It fills its text box and toggle view models from Model on activation and on AssignModel,
 * and watches each of them, so any user edit replaces Model with a new LifterConfig that differs
 * in that one field. AssignSettings sends the current Model to the command handler as a
 * SetConfigValue command, together with the measurement type given as the command parameter.
 */
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;

using ReactiveUI;

using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Lifter.Gui
{
    public class LifterConfigVm : EditableVmBase<LifterConfig>
    {
        /// <summary>
        /// Receives the SetConfigValue commands, and its EnabledObs also gates AssignSettings.
        /// </summary>
        private readonly ICommandHandler<MachineLifterSettingCommand> handler_;

        public TitledIntTextBoxVm IndexVm { get; private set; }
        public TitledDoubleTextBoxVm CenterVm { get; }
        public TitledDoubleTextBoxVm PositiveOffsetVm { get; private set; }
        public TitledDoubleTextBoxVm NegativeOffsetVm { get; private set; }
        public TitledValueVm<bool> EnabledVm { get; private set; }
        public string AssignSettingsTitle { get; }
        public string MeasureTitle { get; }
        public ReactiveCommand<MachineLifterMeasurementType, Unit> AssignSettings { get; }

        public LifterConfigVm(
            EditingVmCommonServices services, 
            ICommandHandler<MachineLifterSettingCommand> handler)
            : base(services)
        {
            handler_ = handler ?? throw new ArgumentNullException(nameof(handler));

            AssignSettingsTitle = Translator.Translate("Save Lifter Settings");
            MeasureTitle = Translator.Translate("Measure");

            // Make a default model
            Model = LifterConfig.GetDefaultConfig(
                Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear));

            // The index comes from the model and cannot be typed in; the int range bounds place no
            // real limit on it.
            IndexVm = new TitledIntTextBoxVm(
                Translator.Translate(Model.Index.Title), 
                SchedulerProvider,
                Translator,
                int.MinValue, int.MaxValue);
            IndexVm.UserInput.IsReadonly = true;

            CenterVm = new TitledDoubleTextBoxVm(
                Translator.Translate("Lifter Position"),
                SchedulerProvider,
                Translator,
                double.MinValue, double.MaxValue);

            PositiveOffsetVm = new TitledDoubleTextBoxVm(
                Translator.Translate("Positive Deadband Offset"),
                SchedulerProvider,
                Translator,
                double.MinValue, double.MaxValue);
            // The positive offset input floors at -0.001 and the negative one caps at 0.001, so
            // each offset keeps its sign apart from a 0.001 tolerance around zero.
            PositiveOffsetVm.UserInput.MinValue = -0.001;

            NegativeOffsetVm = new TitledDoubleTextBoxVm(
                Translator.Translate("Negative Deadband Offset"),
                SchedulerProvider,
                Translator,
                double.MinValue, double.MaxValue);
            NegativeOffsetVm.UserInput.MaxValue = 0.001;

            EnabledVm = new TitledValueVm<bool>
            {
                Title = Translator.Translate("Enable Lifter"),
            };

            // The command passes Model as it stands at execution time. With measurement type None
            // the controller stores it as edited; otherwise the controller takes the current axis
            // position for the chosen field. Can-execute follows the handler's EnabledObs,
            // observed on the dispatcher.
            AssignSettings = ReactiveCommand.Create<MachineLifterMeasurementType>(
                measurementType =>
                {
                    handler_.Execute(new MachineLifterSettingCommand(
                        MachineLifterCommandType.SetConfigValue,
                        Model, measurementType));
                },
                handler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

            // The views are filled from Model before the watchers are attached. The watchers go
            // into the activation disposables, which ReactiveUI disposes on deactivation, so each
            // activation wires a fresh set.
            this.WhenActivated(disposables =>
            {
                UpdateVmsWithModel(Model);
                ConnectOutputObservables(disposables);
            });
        }

        /// <summary>
        /// A null model throws before anything changes. A valid one is stored by the base class and
        /// then pushed into the child view models, which also resets Title.
        /// </summary>
        public override void AssignModel(LifterConfig model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            base.AssignModel(model);

            UpdateVmsWithModel(model);
        }

        /// <summary>
        /// Units and number format for all three distance boxes come from the config's own unit,
        /// not the user unit used for the default model, so a config in another unit is shown in
        /// that unit.
        /// </summary>
        private void UpdateVmsWithModel(LifterConfig config)
        {
            if (config != null)
            {
                var unit = config.Units.Value;
                var valueFormat = Services.UnitDetailProvider.GetValueFormat(unit);

                IndexVm.SetValue(config.Index.Value);
                Title = Translator.Translate("Lifter") + $" {config.Index.Value}";

                EnabledVm.Value = config.Enabled.Value;
                CenterVm.SetValue(config.CenterPosition.Value);
                PositiveOffsetVm.SetValue(config.PositiveOffset.Value);
                NegativeOffsetVm.SetValue(config.NegativeOffset.Value);

                CenterVm.SetDisplayUnits(unit.Abbreviation);
                CenterVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);

                PositiveOffsetVm.SetDisplayUnits(unit.Abbreviation);
                PositiveOffsetVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);

                NegativeOffsetVm.SetDisplayUnits(unit.Abbreviation);
                NegativeOffsetVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);
            }
        }

        /// <summary>
        /// Each watcher compares the new input with the matching Model field and returns early when
        /// they agree. Otherwise it rebuilds the whole LifterConfig, copying the other five fields
        /// from the current Model; the units are always carried over unchanged.
        /// </summary>
        private void ConnectOutputObservables(CompositeDisposable disposables)
        {
            this.WatchVmValue(SchedulerProvider, x => x.IndexVm.UserInput.Value, 
                index => {
                    if (index == Model.Index.Value)
                    {
                        return;
                    }

                    Model = new LifterConfig(
                        index,
                        Model.Enabled.Value,
                        Model.Units.Value,
                        Model.CenterPosition.Value,
                        Model.PositiveOffset.Value,
                        Model.NegativeOffset.Value);
                }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.CenterVm.UserInput.Value,
                center => {
                    // Doubles count as unchanged when they fall within the box's ScaledVariance,
                    // so a value that differs from Model only within that tolerance does not
                    // replace it.
                    if (center.IsEqual(Model.CenterPosition.Value, CenterVm.ScaledVariance))
                    {
                        return;
                    }

                    Model = new LifterConfig(
                        Model.Index.Value,
                        Model.Enabled.Value,
                        Model.Units.Value,
                        center,
                        Model.PositiveOffset.Value,
                        Model.NegativeOffset.Value);
                }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.PositiveOffsetVm.UserInput.Value, 
                positive => {
                    if (positive.IsEqual(Model.PositiveOffset.Value, PositiveOffsetVm.ScaledVariance))
                    {
                        return;
                    }

                    Model = new LifterConfig(
                        Model.Index.Value,
                        Model.Enabled.Value,
                        Model.Units.Value,
                        Model.CenterPosition.Value,
                        positive,
                        Model.NegativeOffset.Value);
                }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.NegativeOffsetVm.UserInput.Value, 
                negative => {
                    if (negative.IsEqual(Model.NegativeOffset.Value, NegativeOffsetVm.ScaledVariance))
                    {
                        return;
                    }

                    Model = new LifterConfig(
                        Model.Index.Value,
                        Model.Enabled.Value,
                        Model.Units.Value,
                        Model.CenterPosition.Value,
                        Model.PositiveOffset.Value,
                        negative);
                }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.EnabledVm.Value, 
                enabled => {
                    if (enabled == Model.Enabled.Value)
                    {
                        return;
                    }

                    Model = new LifterConfig(
                        Model.Index.Value,
                        enabled,
                        Model.Units.Value,
                        Model.CenterPosition.Value,
                        Model.PositiveOffset.Value,
                        Model.NegativeOffset.Value);
                }, disposables);
        }
    }
}
