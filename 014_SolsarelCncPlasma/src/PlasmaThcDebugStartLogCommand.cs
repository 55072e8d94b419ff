namespace Solsarel.Cnc.Plasma
{
    /// <summary>
    /// Starts a new height-control debug log, taking one sample every SampleIntervalMs.
    /// </summary>
    public class PlasmaThcDebugStartLogCommand
    {
        public int SampleIntervalMs { get; }

        public PlasmaThcDebugStartLogCommand(int sampleIntervalMs)
        {
            SampleIntervalMs = sampleIntervalMs;
        }
    }
}
