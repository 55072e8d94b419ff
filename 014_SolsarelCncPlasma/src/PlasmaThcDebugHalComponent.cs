/*
 * Builds a HAL component named "gui-thc-debug" with seven input pins and exposes each pin through
 * a typed input property. For each pin, the constructor creates it with a name and a value type,
 * wraps it in the matching typed input, and then registers it. The pin names and types set here
 * are what the other side of the HAL connection sees.
 */
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Plasma
{
    /// <summary>
    /// HAL component "gui-thc-debug" reading the height controller's internal signals (case, arc
    /// voltage and its slope, pierce and requested voltage, edge lock, enable) for the debug
    /// readout and the debug log. Every pin is an input.
    /// </summary>
    public class PlasmaThcDebugHalComponent : HalComponent
    {
        #region Hal Pins

        public IMachineInput<int> ThcCase { get; private set; }
        public IMachineInput<double> TorchVoltage { get; private set; }
        public IMachineInput<double> TorchVoltageSlope { get; private set; }
        public IMachineInput<double> TorchPierceVoltage { get; private set; }
        public IMachineInput<double> TorchVoltageTarget { get; private set; }
        public IMachineInput<int> ThcEdgeLock { get; private set; }
        public IMachineInput<bool> ThcEnabled { get; private set; }
        #endregion

        #region Construction

        public PlasmaThcDebugHalComponent() : base("gui-thc-debug", true)
        {
            // The pin's value type matches its property: S32 pins back the int inputs, Float pins
            // the double inputs and the Bit pin the bool input.
            var thcCase = new HalPin("thc-case", HalValueType.S32);
            ThcCase = new HalInt32Input(thcCase);
            AddHalPin(thcCase);

            // The pin is named "arcv" but the property is TorchVoltage; the logger stores its
            // value as ArcVoltage.
            var arcVoltage = new HalPin("arcv", HalValueType.Float);
            TorchVoltage = new HalFloatInput(arcVoltage);
            AddHalPin(arcVoltage);

            var arcVoltageSlope = new HalPin("arcv-slope", HalValueType.Float);
            TorchVoltageSlope = new HalFloatInput(arcVoltageSlope);
            AddHalPin(arcVoltageSlope);

            var pierceVoltage = new HalPin("pierce-volt", HalValueType.Float);
            TorchPierceVoltage = new HalFloatInput(pierceVoltage);
            AddHalPin(pierceVoltage);

            // The "req-arcv" pin backs TorchVoltageTarget, which the logger stores as
            // RequestedArcVoltage.
            var requestedVoltage = new HalPin("req-arcv", HalValueType.Float);
            TorchVoltageTarget = new HalFloatInput(requestedVoltage);
            AddHalPin(requestedVoltage);

            var edgeLock = new HalPin("edge-lock", HalValueType.S32);
            ThcEdgeLock = new HalInt32Input(edgeLock);
            AddHalPin(edgeLock);

            var thcEnabled = new HalPin("thc-en", HalValueType.Bit);
            ThcEnabled = new HalBitInput(thcEnabled, false);
            AddHalPin(thcEnabled);
        }
        #endregion
    }
}
