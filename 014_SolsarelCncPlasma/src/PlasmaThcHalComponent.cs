/*
 * Declares the HAL component named gui-thc, which exposes seven pins as typed machine inputs and
 * outputs. Each pin is created, wrapped in a typed adapter, and added to the component, so a
 * property and its registered pin share one HalPin. Pins created without a direction argument are
 * wrapped as inputs. Only offset-man and thc-lockout are created with Out and wrapped as outputs,
 * which makes ManualTorchOffset and ThcLockout the values written from this side.
 */
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Plasma
{
    public class PlasmaThcHalComponent : HalComponent
    {
        #region Hal Pins

        public IMachineInput<double> TorchVoltage { get; private set; }
        public IMachineInput<double> TorchVoltageTarget { get; private set; }
        public IMachineOutput<double> ManualTorchOffset { get; private set; }
        public IMachineInput<double> AppliedZOffset { get; private set; }
        public IMachineInput<bool> ThcEnabled { get; private set; }
        public IMachineInput<int> ThcEdgeLock { get; private set; }
        public IMachineOutput<bool> ThcLockout { get; private set; }
        #endregion

        #region Construction

        public PlasmaThcHalComponent() : base("gui-thc", true)
        {
            var torchVoltage = new HalPin("volt", HalValueType.Float); ;
            TorchVoltage = new HalFloatInput(torchVoltage);
            AddHalPin(torchVoltage);

            var torchVoltageTarget = new HalPin("target-volt", HalValueType.Float);
            TorchVoltageTarget = new HalFloatInput(torchVoltageTarget);
            AddHalPin(torchVoltageTarget);

            var manualTorchOffset = new HalPin("offset-man", HalValueType.Float, HalPinDirection.Out);
            ManualTorchOffset = new HalFloatOutput(manualTorchOffset);
            AddHalPin(manualTorchOffset);

            var appliedZOffset = new HalPin("zoff", HalValueType.Float);
            AppliedZOffset = new HalFloatInput(appliedZOffset);
            AddHalPin(appliedZOffset);

            var thcEnabled = new HalPin("thc-en", HalValueType.Bit);
            // The bit input is the only adapter here that takes a second constructor argument,
            // passed as false.
            ThcEnabled = new HalBitInput(thcEnabled, false);
            AddHalPin(thcEnabled);

            // thc-edgelock is a signed 32-bit pin, so ThcEdgeLock is surfaced as an int input.
            var thcEdgeLock = new HalPin("thc-edgelock", HalValueType.S32);
            ThcEdgeLock = new HalInt32Input(thcEdgeLock);
            AddHalPin(thcEdgeLock);

            var hcLockout = new HalPin("thc-lockout", HalValueType.Bit, HalPinDirection.Out);
            ThcLockout = new HalBitOutput(hcLockout);
            AddHalPin(hcLockout);
        }
        #endregion        
    }
}
