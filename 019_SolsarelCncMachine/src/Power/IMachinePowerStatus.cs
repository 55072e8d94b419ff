namespace Solsarel.Cnc.Machine.Power
{
    /// <summary>
    /// Tells whether machine power is on.
    /// </summary>
    public interface IMachinePowerStatus
    {
        bool MachinePoweredOn { get; }
    }
}
