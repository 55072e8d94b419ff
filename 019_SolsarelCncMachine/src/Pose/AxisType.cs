namespace Solsarel.Cnc.Machine.Pose
{
    /// <summary>
    /// The axis type decides whether a value uses the linear or the angular unit.
    /// </summary>
    public enum AxisType
    {
        Linear,
        Angular
    }
}
