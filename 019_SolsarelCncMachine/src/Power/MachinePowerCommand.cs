namespace Solsarel.Cnc.Machine.Power
{
    /// <summary>
    /// Asks for machine power on (after an emergency-stop reset) or off.
    /// </summary>
    public class MachinePowerCommand
    {
        public MachinePowerCommand(bool powerOn)
        {
            PowerOn = powerOn;
        }

        public bool PowerOn { get; }
    }
}
