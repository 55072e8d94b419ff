using System;

namespace Solsarel.Cnc.Plasma
{
    /// <summary>
    /// One row of the height-control debug log: the debug and torch pin values at Time (UTC).
    /// </summary>
    public class PlasmaThcDebugLogSample
    {
        public DateTime Time { get; set; }
        public int ThcCase { get; set; }
        public double ArcVoltage { get; set; }
        public double ArcVoltageSlope { get; set; }
        public double PierceVoltage { get; set; }
        public double RequestedArcVoltage { get; set; }
        public int EdgeLockout { get; set; }
        public bool ThcEnabled { get; set; }
        public bool TorchOn { get; set; }
        public bool ArcOk { get; set; }
    }
}
