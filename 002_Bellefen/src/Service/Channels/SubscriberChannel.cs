/*
 * Receives protobuf Container messages from a NetMQ subscriber socket serviced by a shared poller,
 * and raises MessageReceived for each one except ping and ping acknowledgements, which only reset
 * the heartbeat counter. Open builds a new socket, starts a watchdog on the supplied tick stream,
 * connects, subscribes the stored topics and only then adds the socket to the poller. Close and
 * Dispose release the watchdog and call CleanupSocket. heartbeatCounter_ is shared: the tick
 * subscription counts it up and the receive handler zeroes it. Topic changes made while connected
 * are queued onto the poller as tasks.
 */
using System.Collections.Generic;
using System;
using Bellefen.ProtocolBuffers;
using NetMQ;
using NetMQ.Sockets;
using Bellefen.Core;
using System.Threading.Tasks;
using System.Threading;
using System.Text;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Bellefen.Service.Channels
{
   public partial class SubscriberChannel : NotifierBase, IDisposable
   {
      private bool disposed_;
      /// <summary>
      /// A read-only wrapper over the live list, so topics added later by AddTopic show through it.
      /// </summary>
      public IReadOnlyList<string> Topics => topics_.AsReadOnly();
      // ReSharper disable once InconsistentNaming
      private readonly NetMQPoller poller_;
      // ReSharper disable once InconsistentNaming
      private SubscriberSocket socket_;
      /// <summary>
      /// False from socket creation until Open adds the socket to the poller.
      /// </summary>
      private bool socketAddedToPoller_;
      // ReSharper disable once InconsistentNaming
      private readonly int expectedFrameCount_;

      private readonly int heartbeatTimeout_;
      /// <summary>
      /// Counts ticks since the last ping, and the watchdog set up in Open compares it with
      /// heartbeatTimeout_.
      /// </summary>
      private int heartbeatCounter_;

      private readonly List<string> topics_;
      private string uri_;
      /// <summary>
      /// Holds the watchdog subscription. It is null before the first Open and after Close, and
      /// Close uses that to return early.
      /// </summary>
      private IDisposable cleanupobs_;
      private readonly IObservable<long> tickTimer_;

      public event EventHandler<Bellefen.ProtocolBuffers.Container> MessageReceived;
      public event EventHandler TimedOut;

      private ChannelState state_;

      public ChannelState State
      {
         get { return state_; }
         // Diagnostics.RecordState runs on every assignment, even when the value is unchanged, and
         // each received message assigns Connected.
         private set
         {
            this.RaiseAndSetIfChanged(ref state_, value);
            Diagnostics.RecordState(value);
         }
      }

      public CommunicationChannelDiagnostics Diagnostics { get; }


      public SubscriberChannel(IEnumerable<string> topics, NetMQPoller poller, int expectedFramecount,
          IObservable<long> timeoutTickStream, int heartbeatTimeout, string diagnosticsName = null)
      {
         // A null poller is rejected, and topics is copied, so later changes to the caller's
         // sequence do not affect the channel.
         poller_ = poller ?? throw new ArgumentNullException(nameof(poller));
         topics_ = new List<string>(topics);
         expectedFrameCount_ = expectedFramecount;
         heartbeatTimeout_ = heartbeatTimeout;
         tickTimer_ = timeoutTickStream;
         Diagnostics = new CommunicationChannelDiagnostics(diagnosticsName ?? "subscriber");
      }

      /// <summary>
      /// Calls CleanupSocket before socket_ is replaced, and gives each new socket a random
      /// four-byte identity.
      /// </summary>
      private void CreateNewSocket() 
      {
         CleanupSocket();

         var rand = new Random();
         var connectionId = new byte[4];
         rand.NextBytes(connectionId);
         var newSocket = new SubscriberSocket { Options = { Identity = connectionId } };

         socket_ = newSocket;
         socketAddedToPoller_ = false;
      }

      /// <summary>
      /// Runs the action and returns false instead of throwing when it fails, so one failed
      /// unsubscribe does not stop the rest.
      /// </summary>
      private static bool TryCleanupSocketAction(Action cleanupAction, string description)
      {
         try
         {
            cleanupAction();
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }

      /// <summary>
      /// Invoked by the poller when the socket has data to read.
      /// </summary>
      private void Socket_ReceiveReady(object sender, NetMQSocketEventArgs args)
      {

         var message = new List<byte[]>();
         var result = args.Socket.TryReceiveMultipartBytes(ref message, expectedFrameCount_);
         // Messages that arrive while TimedOut are dropped, so after a heartbeat timeout the
         // channel stays TimedOut until Open runs again.
         if (result && message.Count > 0 && State != ChannelState.TimedOut)
         {
            Diagnostics.RecordReceive();
            State = ChannelState.Connected;
             // ReSharper disable once InconsistentNaming
            Container rx = null;
            try
            {
               // The payload is the last frame, and any earlier frames are not read. A frame that
               // fails to deserialize is dropped after the receive has already been recorded and
               // State set to Connected.
               rx = ProtoSerializer.ProtoDeserialize<Container>(message[message.Count - 1]);
            }
            catch
            {
               return;
            }
            // Heartbeat messages are consumed here and never reach MessageReceived, and other
            // messages do not reset the counter.
            if (rx.Type == ContainerType.MtPing || rx.Type == ContainerType.MtPingAcknowledge)
            {
               heartbeatCounter_ = 0;
               return;
            }
            MessageReceived?.Invoke(this, rx);
         }
      }

      /// <summary>
      /// Duplicates are ignored. When the channel is not Connected the topic is only stored, and
      /// Open subscribes every stored topic.
      /// </summary>
      public void AddTopic(string t)
      {
         if (!topics_.Contains(t))
         {
            topics_.Add(t);
            if (State == ChannelState.Connected)
            {
               Task.Factory.StartNew(
                   () =>
                   {
                      // socket_ is read again when the task runs on the poller, and the subscribe
                      // is skipped if it is null or disposed by then.
                      var socket = socket_;
                      if (socket == null || socket.IsDisposed) return;
                      socket.Subscribe(t, Encoding.UTF8);
                   }, CancellationToken.None, TaskCreationOptions.None, poller_);

            }
         }
      }

      public void ClearTopics()
      {
         // Unsubscribes a copy of the current topics on the poller thread. topics_ keeps its
         // entries, so a later Open subscribes them again.
         var clearlist = new List<string>(topics_);
         Task.Factory.StartNew(
             () =>
             {
                var socket = socket_;
                if (socket == null || socket.IsDisposed) return;
                foreach (var t in clearlist)
                {
                   var localTopic = t;
                   TryCleanupSocketAction(() => socket.Unsubscribe(localTopic, Encoding.UTF8), $"clear topic {localTopic}");
                }

             }, CancellationToken.None, TaskCreationOptions.None, poller_);
      }

      /// <summary>
      /// Throws ArgumentException for a null or blank uri. If Connect throws, it disposes the
      /// watchdog, calls CleanupSocket, sets Failed and returns false.
      /// </summary>
      public bool Open(string uri)
      {
         if (string.IsNullOrWhiteSpace(uri))
         {
            throw new ArgumentException(nameof(uri));
         }
         uri_ = uri;

         CreateNewSocket(); // for .net framework versions it appears unsubscribing from a socket in the poller is the only reliable way to handle unsubscribing topics without altering subscription topics on disconnect
         Diagnostics.RecordConnectionAttempt();

         State = ChannelState.Connecting;
         socket_.ReceiveReady += Socket_ReceiveReady;

         heartbeatCounter_ = 0;
         // Each tick yields the counter and then increments it, and Take(1) makes the timeout fire
         // at most once per Open. With heartbeatTimeout_ = 3, ticks yield 0, 1, 2, 3, so the
         // fourth tick with no ping in between sets TimedOut and raises TimedOut.
         var timer =
             tickTimer_
             .Select(_ => heartbeatCounter_++) // total hack, but hb pulse needs to be reset without having the heartbeat timer subscribed on the worker thread to ReceiveReady on the subscriber socket
             .Where(count => count >= heartbeatTimeout_)
             .Take(1)
             .Subscribe(_ =>
             {
                Diagnostics.RecordTimeout();
                State = ChannelState.TimedOut;
                TimedOut?.Invoke(this, null);
             });

         cleanupobs_ = new CompositeDisposable { timer };

         try
         {
            socket_.Connect(uri_);
         }
         catch (Exception)
         {
            cleanupobs_.Dispose();
            CleanupSocket();
            State = ChannelState.Failed;
            return false;
         }

         // These calls run on the caller's thread while the socket is not yet in the poller. After
         // poller_.Add, AddTopic and ClearTopics reach the socket through poller tasks.
         foreach (var t in topics_)
         {
            socket_.Subscribe(t, Encoding.UTF8);
         }

         poller_.Add(socket_);
         socketAddedToPoller_ = true;
         return true;
      }

      /// <summary>
      /// Does nothing when cleanupobs_ is null, so repeated Close calls have no effect.
      /// closeForTimeout picks TimedOut over Disconnected as the final state.
      /// </summary>
      public void Close(bool closeForTimeout = false)
      {
         if (cleanupobs_ == null)
         {
            return;
         }
         // dispose subscriptions, closes channel connection, cleans up socket/local subscriber - NetMQSocket
          cleanupobs_.Dispose();
         cleanupobs_ = null;
          CleanupSocket();
         State = closeForTimeout ? ChannelState.TimedOut : ChannelState.Disconnected;
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      {
         // disposed_ makes repeated calls no-ops. Disposing releases the watchdog and calls
         // CleanupSocket, but it does not change State or raise events.
         if (!disposed_)
         {
            if (disposing)
            {
               cleanupobs_?.Dispose();
               CleanupSocket();
            }
            disposed_ = true;
         }
      }
   }

}
