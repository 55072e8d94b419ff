/*
 * Edits one axis's dynamic settings: minimum and maximum limit, maximum velocity and maximum
 * acceleration. Four text box view models show these values in the user's unit, while the
 * immutable Model holds them in its own Units. UpdateVms pushes Model into the boxes. Watchers
 * attached on activation convert each edited value back and replace Model with a copy that differs
 * in that one field. AssignConfig sends the current Model to the axis setting handler;
 * AssignDefault rebuilds velocity and acceleration from the axis configuration and sends the
 * result.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Cnc.Configuration;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Axis.Gui
{
  public class AxisDynamicConfigVm : EditableVmBase<AxisDynamicConfig>
  {
    private readonly ICommandHandler<MachineDynamicAxisSettingCommand> axisConfigHandler_;
    private readonly UnitDetail machineLinearUnits_;
    private readonly UnitDetail machineAngularUnits_;
    private readonly MachineAxisConfig axis_;

    /// <summary>
    /// These visibility flags come from the axis configuration and also decide, on activation,
    /// which fields get watchers, so a hidden field never changes Model.
    /// </summary>
    public bool TrajectoryParamsVisible => axis_.AllowTrajParamOverride.Value;

    public AxisDynamicDoubleTextBoxVm MaxVelocityVm { get; private set; }

    public AxisDynamicDoubleTextBoxVm MaxAccelerationVm { get; private set; }

    public AxisDynamicDoubleTextBoxVm MinLimitVm { get; private set; }

    public bool MinLimitVisible => axis_.AllowMinLimitOverride.Value;

    public AxisDynamicDoubleTextBoxVm MaxLimitVm { get; private set; }

    public bool MaxLimitVisible => axis_.AllowMaxLimitOverride.Value;

    public string AxisConfigTitle => Translator.Translate("Axis Configuration");

    public string AssignConfigTitle => Translator.Translate("Assign Configuration");

    public string AssignDefaultTitle => Translator.Translate("Assign Defaults");

    public string MeasureTitle => Translator.Translate("Measure");

    public ReactiveCommand<Unit, Unit> AssignConfig { get; private set; }

    public ReactiveCommand<Unit, Unit> AssignDefault { get; private set; }

    public AxisDynamicConfigVm(EditingVmCommonServices commonServices, UnitDetail machineLinearUnits, UnitDetail machineAngularUnits,
      ICommandHandler<MachineDynamicAxisSettingCommand> axisConfigHandler, MachineAxisConfig axis)
      : base(commonServices)
    {
      axisConfigHandler_ = axisConfigHandler ?? throw new ArgumentNullException(nameof(axisConfigHandler));
      machineLinearUnits_ = machineLinearUnits ?? throw new ArgumentNullException(nameof(machineLinearUnits));
      machineAngularUnits_ = machineAngularUnits ?? throw new ArgumentNullException(nameof(machineAngularUnits));
      axis_ = axis ?? throw new ArgumentNullException(nameof(axis));

      // The whole "Axis" plus coordinate string is passed to Translate as one text.
      Title = Translator.Translate(("Axis " + axis_.Coordinate.Value));

      // Model starts from defaults in the machine's angular or linear units, matching the axis
      // type; those units become Model.Units for every later conversion.
      Model = AxisDynamicConfig.GetDefaultConfig(axis_.UnitType == UnitDetailType.Angular ? machineAngularUnits_ : machineLinearUnits_);


      // The boxes accept the full double range. Their first values come straight from the axis
      // configuration, before activation converts and reformats them.
      MinLimitVm = new AxisDynamicDoubleTextBoxVm(Translator.Translate(Model.MinLimit.Title), SchedulerProvider,
        Translator, double.MinValue, double.MaxValue);

      MinLimitVm.SetValue(axis_.MinLimit.Value);

      MaxLimitVm = new AxisDynamicDoubleTextBoxVm(Translator.Translate(Model.MaxLimit.Title), SchedulerProvider,
        Translator, double.MinValue, double.MaxValue);

      MaxLimitVm.SetValue(axis_.MaxLimit.Value);

      MaxVelocityVm = new AxisDynamicDoubleTextBoxVm(Translator.Translate(Model.MaxVelocity.Title), SchedulerProvider, Translator,
        double.MinValue, double.MaxValue);

      MaxVelocityVm.SetValue(axis_.MaxVelocity.Value);

      // Velocity and acceleration entries are capped at the axis configuration values read once
      // here.
      MaxVelocityVm.UserInput.MaxValue = axis.MaxVelocity.Value;

      MaxAccelerationVm = new AxisDynamicDoubleTextBoxVm(Translator.Translate(Model.MaxAcceleration.Title),
        SchedulerProvider, Translator, double.MinValue, double.MaxValue);

      MaxAccelerationVm.SetValue(axis_.MaxAcceleration.Value);

      MaxAccelerationVm.UserInput.MaxValue = axis.MaxAcceleration.Value;

      this.WhenActivated(disposables =>
      {
        // Each activation refreshes the boxes from Model and recomputes their defaults before the
        // commands and watchers are created.
        UpdateVms(Model);
        UpdateDefaults();

        // Both commands follow the handler's EnabledObs on the dispatcher and are disposed with
        // the activation.
        AssignConfig =
          ReactiveCommand.Create(() => { axisConfigHandler_.Execute(new MachineDynamicAxisSettingCommand(Model)); },
            axisConfigHandler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher)).DisposeWith(disposables);

        AssignDefault = ReactiveCommand.Create(() =>
          {
            // The axis maximums are scaled by the factor from the user unit to Model.Units. Limits
            // are kept from the current Model, and the new Model is sent at once.
            var convert = Services.UnitDetailProvider.GetUserUnit(axis_.UnitType).GetConversionTo(Model.Units);

            var maxv = axis_.MaxVelocity.Value * convert;
            var maxa = axis_.MaxAcceleration.Value * convert;

            Model = new AxisDynamicConfig(Model.Index.Value, Model.Units, Model.MinLimit.Value, Model.MaxLimit.Value, maxv, maxa);

            axisConfigHandler_.Execute(new MachineDynamicAxisSettingCommand(Model));
          },
          axisConfigHandler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher)).DisposeWith(disposables);

        if (MinLimitVisible)
        {
          // The entered user-unit value is converted into Model.Units. For example, if the user
          // unit were inches and Model.Units millimetres, a factor of 25.4 would turn 2 into 50.8.
          this.WatchVmValue(SchedulerProvider, vm => vm.MinLimitVm.UserInput.Value, minlim =>
          {
            var convert = Services.UnitDetailProvider.GetUserUnit(axis_.UnitType).GetConversionTo(Model.Units);

            var mind = minlim * convert;

            // A value within AxisDynamicScaledVariance of the current one is ignored. A value
            // written back by UpdateVms, or one differing only by conversion rounding, therefore
            // leaves Model unchanged.
            if (Model.MinLimit.Value.IsEqual(mind, AxisDynamicConfig.AxisDynamicScaledVariance))
            {
              return;
            }

            // Model is immutable, so a new config copies index, units and the other three values
            // around the changed one.
            Model = new AxisDynamicConfig(Model.Index.Value, Model.Units, mind, Model.MaxLimit.Value, Model.MaxVelocity.Value,
              Model.MaxAcceleration.Value);
          }, disposables, 250);
        }

        if (MaxLimitVisible)
        {
          this.WatchVmValue(SchedulerProvider, vm => vm.MaxLimitVm.UserInput.Value, maxLim =>
          {
            var convert = Services.UnitDetailProvider.GetUserUnit(axis_.UnitType).GetConversionTo(Model.Units);

            var maxd = maxLim * convert;

            // Same tolerance check as for the minimum limit, applied to the maximum limit.
            if (Model.MaxLimit.Value.IsEqual(maxd, AxisDynamicConfig.AxisDynamicScaledVariance))
            {
              return;
            }

            Model = new AxisDynamicConfig(Model.Index.Value, Model.Units, Model.MinLimit.Value, maxd, Model.MaxVelocity.Value,
              Model.MaxAcceleration.Value);
          }, disposables, 250);
        }

        if (TrajectoryParamsVisible)
        {
          this.WatchVmValue(SchedulerProvider, vm => vm.MaxVelocityVm.UserInput.Value, maxv =>
          {
            var convert = Services.UnitDetailProvider.GetUserUnit(axis_.UnitType).GetConversionTo(Model.Units);

            var maxd = maxv * convert;

            // Same tolerance check, applied to maximum velocity.
            if (Model.MaxVelocity.Value.IsEqual(maxd, AxisDynamicConfig.AxisDynamicScaledVariance))
            {
            return;
            }


            Model = new AxisDynamicConfig(Model.Index.Value, Model.Units, Model.MinLimit.Value, Model.MaxLimit.Value, maxd,
              Model.MaxAcceleration.Value);
          }, disposables, 250);

          this.WatchVmValue(SchedulerProvider, vm => vm.MaxAccelerationVm.UserInput.Value, maxa =>
          {
            var convert = Services.UnitDetailProvider.GetUserUnit(axis_.UnitType).GetConversionTo(Model.Units);

            var maxd = maxa * convert;

            // Same tolerance check, applied to maximum acceleration.
            if (Model.MaxAcceleration.Value.IsEqual(maxd, AxisDynamicConfig.AxisDynamicScaledVariance))
            {
              return;
            }

            Model = new AxisDynamicConfig(Model.Index.Value, Model.Units, Model.MinLimit.Value, Model.MaxLimit.Value,
              Model.MaxVelocity.Value, maxd);
          }, disposables, 250);
        }
      });
    }

    /// <summary>
    /// Null is rejected before the base assigns the model; the boxes are then refreshed to show it
    /// in user units.
    /// </summary>
    public override void AssignModel(AxisDynamicConfig model)
    {
      if (model == null)
      {
        throw new ArgumentNullException(nameof(model));
      }

      base.AssignModel(model);
      UpdateVms(model);
    }

    private void UpdateVms(AxisDynamicConfig model)
    {
      // A null model leaves the boxes as they are.
      if (model != null)
      {
        var userU = Services.UnitDetailProvider.GetUserUnit(model.Units.UnitType);

        // Conversion runs the opposite way from the watchers: from Model.Units to the user unit of
        // the same type. The fine format and precision are applied to all four boxes.
        var convert = model.Units.GetConversionTo(userU);
        var valueFormat = Services.UnitDetailProvider.GetValueFormat(userU);

        MinLimitVm.SetValueFormat(valueFormat.FineFormatString, valueFormat.FinePrecision);
        MinLimitVm.SetValue(model.MinLimit.Value * convert);

        MaxLimitVm.SetValueFormat(valueFormat.FineFormatString, valueFormat.FinePrecision);
        MaxLimitVm.SetValue(model.MaxLimit.Value * convert);

        MaxVelocityVm.SetValueFormat(valueFormat.FineFormatString, valueFormat.FinePrecision);
        MaxVelocityVm.SetValue(model.MaxVelocity.Value * convert);

        MaxAccelerationVm.SetValueFormat(valueFormat.FineFormatString, valueFormat.FinePrecision);
        MaxAccelerationVm.SetValue(model.MaxAcceleration.Value * convert);
      }
    }

    private void UpdateDefaults()
    {
      var u = Services.UnitDetailProvider.GetUserUnit(axis_.UnitType);
      var machineU = axis_.UnitType == UnitDetailType.Angular ? machineAngularUnits_ : machineLinearUnits_;

      // The defaults treat the axis configuration values as machine units and express them in the
      // user unit, which is the unit the boxes display.
      var convert = (double)u.GetConversionFrom(machineU);

      MinLimitVm.DefaultValue = axis_.MinLimit.Value * convert;
      MaxLimitVm.DefaultValue = axis_.MaxLimit.Value * convert;
      MaxVelocityVm.DefaultValue = axis_.MaxVelocity.Value * convert;
      MaxAccelerationVm.DefaultValue = axis_.MaxAcceleration.Value * convert;
    }
  }

}
