namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Asks the machine to stop what it is running. Carries no data.
    /// </summary>
    public class MachineStopCommand
    {
    }
}
