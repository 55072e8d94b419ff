namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Shape of a motion: a straight line or an arc.
    /// </summary>
    public enum NcFeedType
    {
        Line,
        Arc,
    }
}
