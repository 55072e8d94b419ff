namespace Solsarel.Cnc.Machine.Lifter
{
    /// <summary>
    /// None means no measurement has been taken.
    /// </summary>
    public enum MachineLifterMeasurementType
    {
        None,
        Center,
        PositiveOffset,
        NegativeOffset
    }
}
