namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Digital output switched at a point of the path: M62/M64 turn it on, M63/M65 off.
    /// </summary>
    public enum NcGpioFeedType
    {
        On,
        Off,
    }
}
