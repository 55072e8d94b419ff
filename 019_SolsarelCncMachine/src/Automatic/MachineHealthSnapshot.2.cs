namespace Solsarel.Cnc.Machine.Automatic
{
    public enum MachineHealthState
    {
        Ready,
        Warn,
        Fault
    }

    /// <summary>
    /// Marker texts searched for in program text; they must match exactly what the generated
    /// programs contain.
    /// </summary>
    public static class NcProgramMarkers
    {
        public const string RequiresWorkProbeDown = "SOLSAREL_WIZARD_REQUIRES_WORK_PROBE_DOWN";
        public const string SingleUseWizard = "SOLSAREL_WIZARD_SINGLE_USE";
    }
}
