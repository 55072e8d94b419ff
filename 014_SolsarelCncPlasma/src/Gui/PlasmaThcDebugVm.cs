/*
 * Presents live torch height control readings from two HAL components as display fields, and
 * exposes commands that start and stop a debug log. The constructor builds every field view model,
 * formats the voltage-based ones with the user's voltage unit, and fills them once from the
 * components' current values. On each activation the values are read again, and then the
 * components' value streams are subscribed on the dispatcher. Every subscription is tied to that
 * activation's disposables, so it ends on deactivation. Of the fields created, only the two edge
 * slope fields are not marked read-only, and they start from fixed values instead of HAL readings.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Plasma.Gui
{
  public class PlasmaThcDebugVm : VmBase
  {
    #region Private Member Data

    private readonly IUnitDetailProvider unitProvider_;
    /// <summary>
    /// Source of the THC readings: case, torch voltage and its slope, pierce voltage, target
    /// voltage, edge lock and enabled state. Each is read both as a current Value and as a ValueObs
    /// stream.
    /// </summary>
    private readonly PlasmaThcDebugHalComponent thcHalComponent_;
    /// <summary>
    /// Supplies only the torch-on and arc-ok bits, which feed TorchOnVm and ArcOkVm.
    /// </summary>
    private readonly PlasmaTorchHalComponent torchHalComponent_;
    /// <summary>
    /// The handlers' EnabledObs streams decide when StartLogCommand and StopLogCommand can run.
    /// </summary>
    private readonly ICommandHandler<PlasmaThcDebugStartLogCommand> startLogCommand_;
    private readonly ICommandHandler<PlasmaThcDebugStopLogCommand> stopLogCommand_;

    #endregion

    #region Properties

    public TitledDoubleTextBoxVm TargetVoltageVm { get; private set; }
    public TitledDoubleTextBoxVm ArcVoltageVm { get; private set; }
    public TitledDoubleTextBoxVm PierceVoltageVm { get; private set; }
    public TitledDoubleTextBoxVm ArcVoltageSlopeVm { get; private set; }
    /// <summary>
    /// Shows the HAL TorchVoltageTarget value, while ArcVoltageVm shows the measured TorchVoltage.
    /// </summary>
    public TitledDoubleTextBoxVm RequestedArcVoltageVm { get; private set; }
    public TitledIntTextBoxVm ThcCaseVm { get; private set; }
    public TitledIntTextBoxVm EdgeLockoutVm { get; private set; }

    /// <summary>
    /// These boolean indicators are updated through Value, while the text box fields use SetValue.
    /// </summary>
    public TitledValueVm<bool> TorchOnVm { get; private set; }
    public TitledValueVm<bool> ArcOkVm { get; private set; }
    public TitledValueVm<bool> EnabledVm { get; private set; }

    /// <summary>
    /// Editable slope fields in voltage units per second, seeded with 13000 and -13000.
    /// </summary>
    public TitledDoubleTextBoxVm PositiveEdgeSlopeVm { get; private set; }
    public TitledDoubleTextBoxVm NegativeEdgeSlopeVm { get; private set; }
    public ReactiveCommand<Unit, Unit> StartLogCommand { get; }
    public ReactiveCommand<Unit, Unit> StopLogCommand { get; }

    #endregion

    #region Construction and Destruction

    /// <summary>
    /// Throws ArgumentNullException for a null unit provider, HAL component or command handler. The
    /// scheduler provider and translator are passed to the base class unchecked here.
    /// </summary>
    public PlasmaThcDebugVm(ISchedulerProvider schedulerProvider,
                            ITranslationProvider translator,
                            IUnitDetailProvider unitProvider,
                            PlasmaThcDebugHalComponent thcHalComponent,
                            PlasmaTorchHalComponent torchHalComponent,
                            ICommandHandler<PlasmaThcDebugStartLogCommand> startLogCommand,
                            ICommandHandler<PlasmaThcDebugStopLogCommand> stopLogCommand) :
      base(schedulerProvider,
           translator)
    {
      unitProvider_ = unitProvider ?? throw new ArgumentNullException(nameof(unitProvider));
      thcHalComponent_ = thcHalComponent ?? throw new ArgumentNullException(nameof(thcHalComponent));
      torchHalComponent_ = torchHalComponent ?? throw new ArgumentNullException(nameof(torchHalComponent));
      startLogCommand_ = startLogCommand ?? throw new ArgumentNullException(nameof(startLogCommand));
      stopLogCommand_ = stopLogCommand ?? throw new ArgumentNullException(nameof(stopLogCommand));

      // Initialize log commands.
      StartLogCommand = ReactiveCommand.Create(() => startLogCommand_.Execute(new PlasmaThcDebugStartLogCommand(5)),
                                               startLogCommand_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));
      // ObserveOn moves the handler's enable stream onto the dispatcher, so CanExecute, and any
      // button bound to it, changes on the UI thread. The start command above is wired the same
      // way.
      StopLogCommand = ReactiveCommand.Create(() => stopLogCommand_.Execute(new PlasmaThcDebugStopLogCommand()),
                                              stopLogCommand_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

      // Units and formats are read only once, here. Nothing in this class updates the labels and
      // formats below after construction.
      var cutSpeedUnit = unitProvider_.GetUserUnit(UnitDetailType.CutSpeed);
      var profileValueFormat = unitProvider_.GetValueFormat(cutSpeedUnit);
      var voltageUnit = unitProvider_.GetUserUnit(UnitDetailType.Voltage);
      var valueFormat = unitProvider.GetValueFormat(voltageUnit);
      var timeUnit = unitProvider_.GetUserUnit(UnitDetailType.Time);
      var timeValueFormat = unitProvider.GetValueFormat(timeUnit);

      // Positive Edge
      PositiveEdgeSlopeVm = new TitledDoubleTextBoxVm(Translator.Translate("Positive Edge Slope"),
                                                      SchedulerProvider,
                                                      Translator,
                                                      double.MinValue,
                                                      double.MaxValue);
      // The slope unit is the voltage abbreviation plus "/s", for example "V/s" when the
      // abbreviation is "V". The number keeps the plain voltage format and precision.
      PositiveEdgeSlopeVm.SetDisplayUnits($"{voltageUnit.Abbreviation}/s");
      PositiveEdgeSlopeVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);
      PositiveEdgeSlopeVm.SetValue(13000);

      // Negative Edge
      NegativeEdgeSlopeVm = new TitledDoubleTextBoxVm(Translator.Translate("Negative Edge Slope"),
                                                      SchedulerProvider,
                                                      Translator,
                                                      double.MinValue,
                                                      double.MaxValue);
      NegativeEdgeSlopeVm.SetDisplayUnits($"{voltageUnit.Abbreviation}/s");
      NegativeEdgeSlopeVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);
      NegativeEdgeSlopeVm.SetValue(-13000);

      // The limits cover the whole int range, so they place no bound on the values that arrive
      // from HAL. The double fields likewise use double.MinValue to double.MaxValue.
      ThcCaseVm = new TitledIntTextBoxVm(Translator.Translate("THC Case"),
                                         SchedulerProvider,
                                         Translator,
                                         int.MinValue,
                                         int.MaxValue);
      // Read-only through UserInput because the value is written only from HAL, in UpdateInputs
      // and ConnectInputObservables.
      ThcCaseVm.UserInput.IsReadonly = true;

      ArcVoltageVm = new TitledDoubleTextBoxVm(Translator.Translate("Arc Voltage"),
                                               SchedulerProvider,
                                               Translator,
                                               double.MinValue,
                                               double.MaxValue);
      ArcVoltageVm.UserInput.IsReadonly = true;
      ArcVoltageVm.SetDisplayUnits(voltageUnit.Abbreviation);
      ArcVoltageVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);

      ArcVoltageSlopeVm = new TitledDoubleTextBoxVm(Translator.Translate("Arc Voltage Slope"),
                                                    SchedulerProvider,
                                                    Translator,
                                                    double.MinValue,
                                                    double.MaxValue);
      ArcVoltageSlopeVm.UserInput.IsReadonly = true;
      ArcVoltageSlopeVm.SetDisplayUnits($"{voltageUnit.Abbreviation}/s");
      ArcVoltageSlopeVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);

      PierceVoltageVm = new TitledDoubleTextBoxVm(Translator.Translate("Pierce Voltage"),
                                                  SchedulerProvider,
                                                  Translator,
                                                  double.MinValue,
                                                  double.MaxValue);
      PierceVoltageVm.UserInput.IsReadonly = true;
      PierceVoltageVm.SetDisplayUnits(voltageUnit.Abbreviation);
      PierceVoltageVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);

      RequestedArcVoltageVm = new TitledDoubleTextBoxVm(Translator.Translate("Requested Arc Voltage"),
                                                        SchedulerProvider,
                                                        Translator,
                                                        double.MinValue,
                                                        double.MaxValue);
      RequestedArcVoltageVm.UserInput.IsReadonly = true;
      RequestedArcVoltageVm.SetDisplayUnits(voltageUnit.Abbreviation);
      RequestedArcVoltageVm.SetValueFormat(valueFormat.BaseFormatString, valueFormat.BasePrecision);

      EdgeLockoutVm = new TitledIntTextBoxVm(Translator.Translate("Edge Lockout Case"),
                                             SchedulerProvider,
                                             Translator,
                                             int.MinValue,
                                             int.MaxValue);
      EdgeLockoutVm.UserInput.IsReadonly = true;

      // The bool indicators take Title and IsReadonly directly in an object initializer instead of
      // through UserInput, and they get no unit or format.
      TorchOnVm = new TitledValueVm<bool>()
      {
        Title = Translator.Translate("Torch On"),
        IsReadonly = true,
      };

      ArcOkVm = new TitledValueVm<bool>()
      {
        Title = Translator.Translate("Arc OK"),
        IsReadonly = true,
      };

      EnabledVm = new TitledValueVm<bool>()
      {
        Title = Translator.Translate("Enabled"),
        IsReadonly = true,
      };

      AssignOutputs();
      // Fills every display field from the components' current values, so a view has data before
      // the first activation.
      UpdateInputs();

      this.WhenActivated(disposables =>
      {
        // Read again on each activation because the previous activation's subscriptions were
        // disposed. Without this, values that changed in between would stay stale until the next
        // emission.
        AssignOutputs();
        UpdateInputs();

        ConnectOutputObservables(disposables);
        // Each subscription goes into disposables, so deactivation removes it, and the next
        // activation adds fresh ones instead of doubling them.
        ConnectInputObservables(disposables);
      });
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Maps each HAL stream to its field, and the names do not always match. TorchVoltage feeds
    /// ArcVoltageVm, TorchVoltageSlope feeds ArcVoltageSlopeVm, TorchPierceVoltage feeds
    /// PierceVoltageVm, TorchVoltageTarget feeds RequestedArcVoltageVm, and ThcEdgeLock feeds
    /// EdgeLockoutVm. ObserveOn delivers every update on the dispatcher before a field is touched.
    /// </summary>
    private void ConnectInputObservables(System.Reactive.Disposables.CompositeDisposable disposables)
    {
      thcHalComponent_.ThcCase.ValueObs.
                                ObserveOn(SchedulerProvider.Dispatcher).
                                Subscribe(x => ThcCaseVm.SetValue(x)).
                                DisposeWith(disposables);

      thcHalComponent_.TorchVoltage.ValueObs.
                                ObserveOn(SchedulerProvider.Dispatcher).
                                Subscribe(x => ArcVoltageVm.SetValue(x)).
                                DisposeWith(disposables);

      thcHalComponent_.TorchVoltageSlope.ValueObs.
                                      ObserveOn(SchedulerProvider.Dispatcher).
                                      Subscribe(x => ArcVoltageSlopeVm.SetValue(x)).
                                      DisposeWith(disposables);

      thcHalComponent_.TorchPierceVoltage.ValueObs.
                                       ObserveOn(SchedulerProvider.Dispatcher).
                                       Subscribe(x => PierceVoltageVm.SetValue(x)).
                                       DisposeWith(disposables);

      thcHalComponent_.TorchVoltageTarget.ValueObs.
                                       ObserveOn(SchedulerProvider.Dispatcher).
                                       Subscribe(x => RequestedArcVoltageVm.SetValue(x)).
                                       DisposeWith(disposables);

      thcHalComponent_.ThcEdgeLock.ValueObs.
                                   ObserveOn(SchedulerProvider.Dispatcher).
                                   Subscribe(x => EdgeLockoutVm.SetValue(x)).
                                   DisposeWith(disposables);

      thcHalComponent_.ThcEnabled.ValueObs.
                                  ObserveOn(SchedulerProvider.Dispatcher).
                                  Subscribe(x => EnabledVm.Value = x).
                                  DisposeWith(disposables);

      // The last two streams come from the torch component, not the THC component.
      torchHalComponent_.TorchOn.ValueObs.
                                 ObserveOn(SchedulerProvider.Dispatcher).
                                 Subscribe(x => TorchOnVm.Value = x).
                                 DisposeWith(disposables);

      torchHalComponent_.ArcOkay.ValueObs.
                                 ObserveOn(SchedulerProvider.Dispatcher).
                                 Subscribe(x => ArcOkVm.Value = x).
                                 DisposeWith(disposables);
    }

    private void ConnectOutputObservables(System.Reactive.Disposables.CompositeDisposable disposables)
    {
    }

    /// <summary>
    /// Uses the same field-to-pin mapping as ConnectInputObservables but reads each pin's current
    /// Value once. When adding a field, change both methods together.
    /// </summary>
    private void UpdateInputs()
    {
      ThcCaseVm.SetValue(thcHalComponent_.ThcCase.Value);
      ArcVoltageVm.SetValue(thcHalComponent_.TorchVoltage.Value);
      ArcVoltageSlopeVm.SetValue(thcHalComponent_.TorchVoltageSlope.Value);
      PierceVoltageVm.SetValue(thcHalComponent_.TorchPierceVoltage.Value);
      RequestedArcVoltageVm.SetValue(thcHalComponent_.TorchVoltageTarget.Value);
      EdgeLockoutVm.SetValue(thcHalComponent_.ThcEdgeLock.Value);
      EnabledVm.Value = thcHalComponent_.ThcEnabled.Value;

      TorchOnVm.Value = torchHalComponent_.TorchOn.Value;
      ArcOkVm.Value = torchHalComponent_.ArcOkay.Value;
    }

    private void AssignOutputs()
    {
    }

    #endregion
  }
}
