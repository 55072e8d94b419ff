/*
 * Declares the HAL component named gui-torch with five bit pins, each wrapped in a typed adapter
 * that shares the pin added to the component. torch-on-man and dry-run are created with Out
 * direction and exposed as outputs. thc-torch-on, thc-arcok and flameout have no direction
 * argument and are exposed as inputs, each given false as a second adapter argument.
 */
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Plasma
{
    public class PlasmaTorchHalComponent : HalComponent
    {
        #region Hal Pins

        public IMachineOutput<bool> ForceTorchOn { get; }
        public IMachineInput<bool> TorchOn { get; }
        public IMachineInput<bool> ArcOkay { get; }
        public IMachineOutput<bool> DryRun { get; }
        public IMachineInput<bool> Flameout { get; }
        #endregion

        #region Construction

        public PlasmaTorchHalComponent() : base("gui-torch", true)
        {
            // PlasmaTorchController enables this output only when the machine is homed and
            // powered, and clears it on breakaway.
            var torchOnManual = new HalPin("torch-on-man", HalValueType.Bit, HalPinDirection.Out);
            ForceTorchOn = new HalBitOutput(torchOnManual);
            AddHalPin(torchOnManual);

            var thcTorchOn = new HalPin("thc-torch-on", HalValueType.Bit);
            TorchOn = new HalBitInput(thcTorchOn, false);
            AddHalPin(thcTorchOn);

            var thcArcOk = new HalPin("thc-arcok", HalValueType.Bit);
            ArcOkay = new HalBitInput(thcArcOk, false);
            AddHalPin(thcArcOk);

            var dryRun = new HalPin("dry-run", HalValueType.Bit, HalPinDirection.Out);
            DryRun = new HalBitOutput(dryRun);
            AddHalPin(dryRun);

            var flameout = new HalPin("flameout", HalValueType.Bit);
            Flameout = new HalBitInput(flameout, false);
            AddHalPin(flameout);
        }
        #endregion        
    }
}
