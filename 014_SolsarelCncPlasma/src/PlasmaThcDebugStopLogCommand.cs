namespace Solsarel.Cnc.Plasma
{
    /// <summary>
    /// Stops the running height-control debug log and offers to save it.
    /// </summary>
    public class PlasmaThcDebugStopLogCommand
    {
    }
}
