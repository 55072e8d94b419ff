/*
 * Pushes the active plasma cut and edge settings onto the HAL output pins of a
 * PlasmaConsumableHalComponent, and forwards the cut parameters to the interpreter as an
 * NcParameterCommand. The latest non-null tech selection is cached. Each trigger rewrites the pins
 * from that cache through UpdatePinsWithCached: a new selection, a material profile change, an
 * interpreter linear unit change, a tool change to the plasma tool, or an edge modifier command.
 * Only a new selection, or the start-up sync, also resends interpreter parameters through
 * SyncParams. The four subscriptions live in one CompositeDisposable that Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Core.Reactive;
using Solsarel.Tech.Plasma;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Command;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Cnc.Plasma;

public class MachinekitPlasmaConsumableHalController : ReactiveObject, IDisposable, ICommandHandler<PlasmaThcEdgeModifierCommand>
{
  /// <summary>
  /// Tool number whose change requests this controller acknowledges; requests for any other number
  /// are ignored here.
  /// </summary>
  private readonly int plasmaToolNumber_;
  /// <summary>
  /// Written to the Z velocity limit pin whenever no positive limit can be computed from the cut
  /// feed.
  /// </summary>
  private const double PLASMA_BIG_ZVEL = -1;
  
  private bool disposed_;
  private readonly IDisposable cleanup_;
  private readonly ISchedulerProvider schedulerProvider_;
  private readonly PlasmaConsumableHalComponent halComponent_;
  private readonly IPlasmaTechSelectionProvider consumableSelectionProvider_;
  private readonly IPositionProvider position_;
  private readonly IToolChangeController toolChanger_;
  private readonly ICommandHandler<NcParameterCommand> paramHandler_;

  /// <summary>
  /// Stays null until a selection arrives. Until then, pin refreshes skip the cut and edge pins and
  /// SyncParams sends its default set.
  /// </summary>
  private PlasmaTechSelectionState? cachedConsumableSelection_;

  /// <summary>
  /// Always enabled; the observable emits true once and completes.
  /// </summary>
  public IObservable<bool> EnabledObs => Observable.Return(true);
  public bool Enabled => true;

  /// <summary>
  /// Multiplier applied only to EdgeBound. It is kept between refreshes, so every later refresh
  /// reuses the last commanded value.
  /// </summary>
  double edgeModifier_ = 1.0;

  public MachinekitPlasmaConsumableHalController(
    ISchedulerProvider schedulerProvider,
    PlasmaConsumableHalComponent halComponent,
    IPlasmaTechSelectionProvider consumableSelectionProvider,
    IPositionProvider position,
    IToolChangeController toolChanger,
    ICommandHandler<NcParameterCommand> paramHandler,
    int primaryHeadToolNumber)
  {
    schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
    halComponent_ = halComponent ?? throw new ArgumentNullException(nameof(halComponent));
    consumableSelectionProvider_ = consumableSelectionProvider ?? throw new ArgumentNullException(nameof(consumableSelectionProvider));
    position_ = position ?? throw new ArgumentNullException(nameof(position));
    toolChanger_ = toolChanger ?? throw new ArgumentNullException(nameof(toolChanger));
    paramHandler_ = paramHandler ?? throw new ArgumentNullException(nameof(paramHandler));
    plasmaToolNumber_ = primaryHeadToolNumber;

    var selectionObservable = this.WhenAnyValue(x => x.consumableSelectionProvider_.TechSelection).ObserveOn(schedulerProvider_.Immediate)
      .Subscribe(selection =>
      {
        AssignSelectionToPins(selection);
      });

    var profileObservable = this.WhenAnyValue(x => x.consumableSelectionProvider_.MaterialProfile).ObserveOn(schedulerProvider_.Immediate)
      .Subscribe(profile =>
      {
        UpdatePinsWithCached();
      });

    var unitObserveable = position_.InterpLinearUnitObs.ObserveOn(schedulerProvider_.Immediate)
      .Subscribe(x =>
      {
        UpdatePinsWithCached();
      });

    var toolChangeObservable = toolChanger_.ToolChangeRequested.ObserveOn(schedulerProvider_.Immediate)
      .Subscribe(changeRequested =>
      {
        // Both conditions are needed, so false emissions and requests for other tools are ignored.
        // Pins are refreshed first, so they already hold the cached settings when the Changed
        // acknowledgement is sent.
        if (toolChanger_.NewToolNumber == plasmaToolNumber_ && changeRequested)
        {
          UpdatePinsWithCached();

          toolChanger_.Execute(new MachineManualToolChangeCommand(MachineToolChangeCommandResponse.Changed));
        }
      });

    // sync state always on start
    SyncParams(); 
    AssignSelectionToPins(consumableSelectionProvider_.TechSelection);

    cleanup_ = new CompositeDisposable
    {
      selectionObservable,
      profileObservable,
      unitObserveable,
      toolChangeObservable
    };
  }

  /// <summary>
  /// A null command is ignored. Otherwise the new modifier takes effect at once: modifier 0.5 with
  /// an EdgeBound of 4 writes 2 to the edge-bound pin.
  /// </summary>
  public void Execute(PlasmaThcEdgeModifierCommand command)
  {
    if (command != null)
    {
      edgeModifier_ = command.Modifier;
      UpdatePinsWithCached();
    }
  }

  /// <summary>
  /// Null selections are dropped without clearing the cache, so the pins keep the previous
  /// selection's values.
  /// </summary>
  private void AssignSelectionToPins(PlasmaTechSelectionState? selection)
  {
    if (selection == null)
    {
      return;
    }

    cachedConsumableSelection_ = selection;

    UpdatePinsWithCached();
    SyncParams();
  }

  private void SyncParams()
  {
    // Forward this to the interp for handling
    var list = new List<NcParameter>();
    var active = cachedConsumableSelection_?.ActiveCutSetting;
    // Without an active cut setting a fixed default set is sent, so the interpreter still receives
    // a value for every parameter name.
    if (active == null)
    {
      list.Add(new NcParameter(
        -1,
        100.0,
        halComponent_.CutVoltage.GetHalName()));
      list.Add(new NcParameter(
        -1,
        0.06,
        halComponent_.CutHeight.GetHalName()));
      list.Add(new NcParameter(
        -1,
        100.0,
        halComponent_.CutFeed.GetHalName()));

      list.Add(new NcParameter(
        -1,
        0.15,
        halComponent_.PierceHeight.GetHalName()));
      list.Add(new NcParameter(
        -1,
        0.10,
        halComponent_.PierceDelay.GetHalName()));
      list.Add(new NcParameter(
        -1,
        1.00,
        halComponent_.RapidHeight.GetHalName()));
      list.Add(new NcParameter(
        -1,
        0.25,
        halComponent_.ProbeRPlane.GetHalName()));
      // Sent as 0 in both branches.
      list.Add(new NcParameter(
        -1,
        0,
        "_hal[w-plasma-cut-pos]"));
    }
    else
    {
      // Values are sent as stored in the setting, without the unit conversion that
      // UpdatePinsWithCached applies to the pins.
      list.Add(new NcParameter(
        -1,
        active.Voltage,
        halComponent_.CutVoltage.GetHalName()));
      list.Add(new NcParameter(
        -1,
        active.CutHeight,
        halComponent_.CutHeight.GetHalName()));
      list.Add(new NcParameter(
        -1,
        active.CutFeed,
        halComponent_.CutFeed.GetHalName()));
      
      list.Add(new NcParameter(
        -1,
        active.PierceHeight,
        halComponent_.PierceHeight.GetHalName()));
      list.Add(new NcParameter(
        -1,
        active.PierceDelay,
        halComponent_.PierceDelay.GetHalName()));
      list.Add(new NcParameter(
        -1,
        active.RapidHeight,
        halComponent_.RapidHeight.GetHalName()));
      list.Add(new NcParameter(
        -1,
        active.RPlane,
        halComponent_.ProbeRPlane.GetHalName()));
      list.Add(new NcParameter(
        -1,
        0,
        "_hal[w-plasma-cut-pos]"));
    }

    paramHandler_.Execute(new NcParameterCommand(list));
  }

  private void UpdatePinsWithCached()
  {
    var toolSetting = cachedConsumableSelection_?.ActiveCutSetting;
    if (toolSetting != null)
    {
      // Heights and feed are multiplied by the factor from the selection's linear units to the
      // interpreter's units, while voltage and pierce delay are written unconverted. If the
      // selection has no units, none of these pins are written.
      var currentUnit = cachedConsumableSelection_?.ActiveLinearUnits;
      if (currentUnit != null)
      {
        var unitConv = currentUnit.GetConversionTo(position_.InterpLinearUnit);

        halComponent_.CutVoltage.SetValue(toolSetting.Voltage);
        halComponent_.CutHeight.SetValue(toolSetting.CutHeight * unitConv);
        halComponent_.CutFeed.SetValue(toolSetting.CutFeed * unitConv);
        halComponent_.PierceHeight.SetValue(toolSetting.PierceHeight * unitConv);
        halComponent_.PierceDelay.SetValue(toolSetting.PierceDelay);
        halComponent_.RapidHeight.SetValue(toolSetting.RapidHeight * unitConv);
        halComponent_.ProbeRPlane.SetValue(toolSetting.RPlane * unitConv);
      }
    }

    var edgeSetting = cachedConsumableSelection_?.ActiveEdgeSetting;
    if (edgeSetting != null)
    {
      halComponent_.PositiveSlope.SetValue(edgeSetting.PositiveSlope);
      halComponent_.EdgeBound.SetValue(edgeSetting.EdgeBound * edgeModifier_);
      halComponent_.SampleSlope.SetValue(edgeSetting.SampleSlope);
    }

    var currentUnit2 = cachedConsumableSelection_?.ActiveLinearUnits;

    // The limit comes from the CutFeed pin value as just written, or its previous value if no cut
    // setting was applied. That value is converted from interpreter to machine units, then doubled
    // unless the profile is LowerLimit. Example: pin 50, factor 1, profile not LowerLimit gives
    // 100; a feed of 0 gives 0, which falls back to PLASMA_BIG_ZVEL.
    if (currentUnit2 != null && consumableSelectionProvider_.MaterialProfile != MaterialProfileType.None)
    {
      var unitConv = position_.InterpLinearUnit.GetConversionTo(position_.MachineLinearUnit);
      var boost = consumableSelectionProvider_.MaterialProfile == MaterialProfileType.LowerLimit ? 1.0 : 2.0;
      var vel1 = halComponent_.CutFeed.Value * unitConv * boost;
      if (vel1 <= 0)
        vel1 = PLASMA_BIG_ZVEL;

      halComponent_.ZVelocityLimit.SetValue(vel1);
    }
    else
    {
      halComponent_.ZVelocityLimit.SetValue(PLASMA_BIG_ZVEL);
    }

    // Written on every refresh, even with no cached selection; the pin receives the enum's numeric
    // value.
    halComponent_.MaterialTopology.SetValue((uint)consumableSelectionProvider_.MaterialProfile);
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// After the first call, repeated calls do nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (!disposed_)
    {
      if (disposing)
      {
        cleanup_.Dispose();
      }

      disposed_ = true;
    }
  }
}
