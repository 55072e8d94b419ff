/*
 * Holds the plasma cutting selection as ten references, from material through edge-detect setting.
 * It also defines a small record of a torch on/off change with its time. A selection is built in
 * one constructor call and is read from and written to JSON by
 * PlasmaTechSelectionStateJsonConverter. Its setters are internal, so only code in this assembly
 * can change a selection after it is made.
 */
using Solsarel.Core;
using Solsarel.Core.Units;
using Newtonsoft.Json;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;

namespace Solsarel.Tech.Plasma
{
  /// <summary>
  /// The attribute sends every Json.NET read and write of this type through
  /// PlasmaTechSelectionStateJsonConverter, which stores each of the ten properties under its own
  /// name.
  /// </summary>
  [JsonConverter(typeof(PlasmaTechSelectionStateJsonConverter))]
  public class PlasmaTechSelectionState
  {
    public Material                ActiveMaterial        { get; internal set; }
    public MaterialThicknessWrapper ActiveThickness       { get; internal set; }
    public ConsumableGroup         ActiveConsumableGroup { get; internal set; }
    public Gas                     ActivePlasmaGas       { get; internal set; }
    public Gas                     ActiveShieldGas       { get; internal set; }
    public PlasmaProcess           ActiveProcess         { get; internal set; }
    public PlasmaQualityWrapper    ActiveQuality         { get; internal set; }
    public CutSetting              ActiveCutSetting      { get; internal set; }
    public UnitDetail              ActiveLinearUnits     { get; internal set; }
    public ThcEdgeDetectSetting    ActiveEdgeSetting     { get; internal set; }

    /// <summary>
    /// Every parameter defaults to null, so a call with no arguments gives a state with nothing
    /// selected; the converter passes all ten in this same order.
    /// </summary>
    public PlasmaTechSelectionState(Material material = null, MaterialThicknessWrapper thickness = null,
      ConsumableGroup consumableGroup = null, Gas plasmaGas = null, Gas shieldGas = null, PlasmaProcess process = null,
      PlasmaQualityWrapper quality = null, CutSetting cutSetting = null, UnitDetail units = null, ThcEdgeDetectSetting activeEdgeSetting = null)
    {
      ActiveMaterial        = material;
      ActiveThickness       = thickness;
      ActiveConsumableGroup = consumableGroup;
      ActivePlasmaGas       = plasmaGas;
      ActiveShieldGas       = shieldGas;
      ActiveProcess         = process;
      ActiveQuality         = quality;
      ActiveCutSetting      = cutSetting;
      ActiveLinearUnits     = units;
      ActiveEdgeSetting     = activeEdgeSetting;
    }
  }

  public class PlasmaTorchStatusUpdateCommand
  {
    public DateTime TimeStamp { get; set; }
    public Boolean  TorchOn   { get; set; }

    public PlasmaTorchStatusUpdateCommand(DateTime timeStamp, Boolean torchOn)
    {
      this.TimeStamp = timeStamp;
      this.TorchOn   = torchOn;
    }
  }
}
