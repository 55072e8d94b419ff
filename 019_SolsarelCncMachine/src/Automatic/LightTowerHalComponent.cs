/*
 * Provides the light tower's two HAL bit output pins, "green" and "red", under the component name
 * gui-light-tower, and exposes each pin as a boolean machine output.
 */
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Automatic
{
  public class LightTowerHalComponent : HalComponent
  {
    public const string ComponentName = "gui-light-tower";

    public IMachineOutput<bool> GreenLight { get; private set; }
    public IMachineOutput<bool> RedLight { get; private set; }

    public LightTowerHalComponent() :
      base(ComponentName, autoReady: true)
    {
      // Each pin is wrapped as an output for callers and also registered with the component.
      var greenPin = new HalPin("green", HalValueType.Bit, HalPinDirection.HalOut);
      GreenLight = new HalBitOutput(greenPin);
      AddHalPin(greenPin);

      var redPin = new HalPin("red", HalValueType.Bit, HalPinDirection.HalOut);
      RedLight = new HalBitOutput(redPin);
      AddHalPin(redPin);
    }
  }
}
