using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Power
{
    /// <summary>
    /// HAL component "gui-reserved": the safety signals every machine has. The head breakaway and
    /// the emergency-stop and communication states are read from the control; the watchdog bit is
    /// written by the GUI and feeds the control's remote watchdog ("watchdog" net).
    /// </summary>
    public sealed class EmergencyHalComponent : HalComponent
    {
        public const string ComponentName = "gui-reserved";

        /// <summary>
        /// True while the torch head is broken away; the override pin lets the operator run past it.
        /// </summary>
        public IMachineInputOverridable<bool> HeadBreakaway { get; }

        /// <summary>
        /// Toggled by the GUI while it is alive.
        /// </summary>
        public IMachineOutput<bool> Watchdog { get; }

        /// <summary>
        /// True while the emergency-stop chain is closed, so the machine may be powered.
        /// </summary>
        public IMachineInput<bool> EmergencyStop { get; }

        /// <summary>
        /// True once the control reports its field-bus communication ready.
        /// </summary>
        public IMachineInput<bool> CommsReady { get; }

        public EmergencyHalComponent() : base(ComponentName, true, null)
        {
            HeadBreakaway = new HalOverridableBitInput(
                AddPin("head-breakaway", HalValueType.Bit, HalPinDirection.HaluiToGui),
                AddPin("head-breakaway-override", HalValueType.Bit, HalPinDirection.GuiToHalui));
            Watchdog = new HalBitOutput(AddPin("watchdog", HalValueType.Bit, HalPinDirection.GuiToHalui));
            EmergencyStop = new HalBitInput(AddPin("estop-ok", HalValueType.Bit, HalPinDirection.HaluiToGui));
            CommsReady = new HalBitInput(AddPin("comms-ready", HalValueType.Bit, HalPinDirection.HaluiToGui));
        }

        private HalPin AddPin(string name, HalValueType type, HalPinDirection direction)
        {
            var pin = new HalPin(name, type, direction);
            AddHalPin(pin);
            return pin;
        }
    }
}
