namespace Solsarel.Cnc.Machine.Override
{
    public enum MachineOverrideType
    {
        Rapid,
        Feed,
        SpindleSpeed
    }
}
