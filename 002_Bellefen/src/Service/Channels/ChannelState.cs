/*
 * Lists the connection states a channel reports, and SubscriberChannel sets each of them.
 */
namespace Bellefen.Service.Channels
{
   public enum ChannelState
   {
      Disconnected,
      Connecting,
      Connected,
      TimedOut,
      Failed
   }
}
