namespace Bellefen.Service.Channels
{
    /// <summary>
    /// Number of frames a channel expects per received message, by channel.
    /// </summary>
    public enum ChannelIndex
    {
        Command = 1
    }
}
