namespace Bellefen.Service.Channels
{
   public partial class SubscriberChannel
   {
      /// <summary>
      /// Detaches and disposes the current socket, taking it out of the poller first if it was
      /// added; safe to call when there is none.
      /// </summary>
      private void CleanupSocket()
      {
         var socket = socket_;
         socket_ = null;
         if (socket == null)
            return;
         socket.ReceiveReady -= Socket_ReceiveReady;
         if (socketAddedToPoller_)
         {
            socketAddedToPoller_ = false;
            TryCleanupSocketAction(() => poller_.RemoveAndDispose(socket), "remove socket from poller");
         }
         else
         {
            TryCleanupSocketAction(socket.Dispose, "dispose socket");
         }
      }
   }
}
