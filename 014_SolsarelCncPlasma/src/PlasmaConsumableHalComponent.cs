/*
 * Declares a HAL component named gui-consum with twelve output pins. They carry the plasma cut,
 * pierce, edge-detection, Z velocity limit and material values written by the controller. Each pin
 * is created, wrapped in a typed machine output that callers write through, and registered with
 * the component. The properties and the HAL pins are therefore one-to-one.
 */
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Plasma;

public class PlasmaConsumableHalComponent : HalComponent
  {
    /// <summary>
    /// CutVoltage is get-only while the other properties have private setters; each is assigned
    /// exactly once, in the constructor.
    /// </summary>
    public IMachineOutput<double> CutVoltage { get; }
    public IMachineOutput<double> CutFeed { get; private set; }
    public IMachineOutput<double> CutHeight { get; private set; }
    public IMachineOutput<double> PierceHeight { get; private set; }
    public IMachineOutput<double> PierceDelay { get; private set; }
    public IMachineOutput<double> RapidHeight { get; private set; }
    public IMachineOutput<double> ProbeRPlane { get; private set; }
    public IMachineOutput<double> PositiveSlope { get; private set; }
    public IMachineOutput<double> EdgeBound { get; private set; }
    public IMachineOutput<double> SampleSlope { get; private set; }
    public IMachineOutput<double> ZVelocityLimit { get; private set; }
    public IMachineOutput<uint> MaterialTopology { get; private set; }

    /// <summary>
    /// Every pin goes through the same three steps: create the pin, wrap it in the output exposed
    /// by its property, and register it with AddHalPin. All twelve pins are Out; eleven are Float
    /// and one is U32.
    /// </summary>
    public PlasmaConsumableHalComponent() : base("gui-consum", autoReady: true)
    {
      var cutVoltage = new HalPin("cut-voltage", HalValueType.Float, HalPinDirection.Out);
      CutVoltage = new HalFloatOutput(cutVoltage);
      AddHalPin(cutVoltage);

      var cutFeed = new HalPin("cut-feed", HalValueType.Float, HalPinDirection.Out);
      CutFeed = new HalFloatOutput(cutFeed);
      AddHalPin(cutFeed);

      var cutHeight = new HalPin("cut-height", HalValueType.Float, HalPinDirection.Out);
      CutHeight = new HalFloatOutput(cutHeight);
      AddHalPin(cutHeight);

      var pierceHeight = new HalPin("pierce-height", HalValueType.Float, HalPinDirection.Out);
      PierceHeight = new HalFloatOutput(pierceHeight);
      AddHalPin(pierceHeight);

      var pierceDelay = new HalPin("pierce-delay", HalValueType.Float, HalPinDirection.Out);
      PierceDelay = new HalFloatOutput(pierceDelay);
      AddHalPin(pierceDelay);

      var rapidHeight = new HalPin("rapid-height", HalValueType.Float, HalPinDirection.Out);
      RapidHeight = new HalFloatOutput(rapidHeight);
      AddHalPin(rapidHeight);

      var probeRPlane = new HalPin("probe-r-plane", HalValueType.Float, HalPinDirection.Out);
      ProbeRPlane = new HalFloatOutput(probeRPlane);
      AddHalPin(probeRPlane);

      var positiveSlope = new HalPin("pos-slope", HalValueType.Float, HalPinDirection.Out);
      PositiveSlope = new HalFloatOutput(positiveSlope);
      AddHalPin(positiveSlope);

      var edgeBound = new HalPin("edge-bound", HalValueType.Float, HalPinDirection.Out);
      EdgeBound = new HalFloatOutput(edgeBound);
      AddHalPin(edgeBound);

      var sampleSlope = new HalPin("samp-slope", HalValueType.Float, HalPinDirection.Out);
      SampleSlope = new HalFloatOutput(sampleSlope);
      AddHalPin(sampleSlope);

      // The only unsigned pin; the controller writes the material profile enum's numeric value
      // here.
      var materialTopology = new HalPin("mat-top", HalValueType.U32, HalPinDirection.Out);
      MaterialTopology = new HalUInt32Output(materialTopology);
      AddHalPin(materialTopology);

      // Receives the Z velocity limit computed from cut feed and material profile, or the fallback
      // value when none is computed.
      var zvLimitPin = new HalPin("thc-zvlim", HalValueType.Float, HalPinDirection.Out);
      ZVelocityLimit = new HalFloatOutput(zvLimitPin);
      AddHalPin(zvLimitPin);
    }
  }
