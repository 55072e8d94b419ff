using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Attachments
{
    /// <summary>
    /// HAL component "gui-tube-stab", declared by the machine's HAL configuration on machines with
    /// a tube stabilizer: one bit output that enables the stabilizer.
    /// </summary>
    public class TubeStabilizerHalComponent : HalComponent
    {
        public const string ComponentName = "gui-tube-stab";

        public IMachineOutput<bool> TubeStabilizerEnable { get; private set; }

        public TubeStabilizerHalComponent() : base(ComponentName)
        {
            var enable = new HalPin("enable", HalValueType.Bit, HalPinDirection.Out);
            AddHalPin(enable);
            TubeStabilizerEnable = new HalBitOutput(enable);
        }
    }
}
