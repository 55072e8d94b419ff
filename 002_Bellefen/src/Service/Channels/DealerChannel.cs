using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellefen.Core;
using Bellefen.ProtocolBuffers;
using NetMQ;
using NetMQ.Sockets;

namespace Bellefen.Service.Channels
{
   /// <summary>
   /// Request channel to a controller service (command, launcher command, HAL command) over a
   /// DEALER socket owned by the poller. Every tick of the timeout stream sends a ping; any message
   /// received resets the count, and heartbeatTimeout ticks without one time the channel out.
   /// Pings and their acknowledgements are consumed here. Each received message is first offered
   /// as raw sideband; one a sideband handler claims is not raised as MessageReceived.
   /// </summary>
   public class DealerChannel : NotifierBase, IDisposable
   {
      private static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(1);

      private readonly NetMQPoller poller_;
      private readonly int expectedFrameCount_;
      private readonly IObservable<long> tickTimer_;
      private readonly int heartbeatTimeout_;
      private readonly byte[] ping_ = new Container { Type = ContainerType.MtPing }.ProtoSerialize();
      private DealerSocket socket_;
      private bool socketAddedToPoller_;
      private int heartbeatCounter_;
      private IDisposable cleanupobs_;
      private ChannelState state_;
      private bool disposed_;

      public event EventHandler<Container> MessageReceived;
      public event EventHandler<CommandSidebandMessageEventArgs> RawMessageReceived;
      public event EventHandler<ChannelState> StateChanged;
      public event EventHandler TimedOut;

      public DealerChannel(NetMQPoller poller, int expectedFrameCount, IObservable<long> timeoutTickStream,
          int heartbeatTimeout, string diagnosticsName = null)
      {
         poller_ = poller ?? throw new ArgumentNullException(nameof(poller));
         expectedFrameCount_ = expectedFrameCount;
         tickTimer_ = timeoutTickStream;
         heartbeatTimeout_ = heartbeatTimeout;
         Diagnostics = new CommunicationChannelDiagnostics(diagnosticsName ?? "dealer");
      }

      public CommunicationChannelDiagnostics Diagnostics { get; }

      public ChannelState State
      {
         get { return state_; }
         private set
         {
            if (RaiseAndSetIfChanged(ref state_, value))
            {
               Diagnostics.RecordState(value);
               StateChanged?.Invoke(this, value);
            }
         }
      }

      /// <summary>
      /// Connects a fresh socket; returns false and sets Failed if the connect throws.
      /// </summary>
      public bool Open(string uri)
      {
         if (string.IsNullOrWhiteSpace(uri))
            throw new ArgumentException(nameof(uri));

         cleanupobs_?.Dispose();
         CleanupSocket();
         var identity = new byte[4];
         new Random().NextBytes(identity);
         socket_ = new DealerSocket { Options = { Identity = identity, Linger = TimeSpan.Zero } };
         socket_.ReceiveReady += Socket_ReceiveReady;
         Diagnostics.RecordConnectionAttempt();
         State = ChannelState.Connecting;

         heartbeatCounter_ = 0;
         var timer = tickTimer_
             .Select(_ => heartbeatCounter_++)
             .Subscribe(count =>
             {
                if (count >= heartbeatTimeout_)
                {
                   cleanupobs_?.Dispose();
                   Diagnostics.RecordTimeout();
                   State = ChannelState.TimedOut;
                   TimedOut?.Invoke(this, null);
                }
                else
                {
                   Send(ping_, null, false);
                }
             });
         cleanupobs_ = new CompositeDisposable { timer };

         try
         {
            socket_.Connect(uri);
         }
         catch (Exception)
         {
            cleanupobs_.Dispose();
            cleanupobs_ = null;
            CleanupSocket();
            State = ChannelState.Failed;
            return false;
         }

         poller_.Add(socket_);
         socketAddedToPoller_ = true;
         return true;
      }

      /// <summary>
      /// A full reset leaves the channel TimedOut, so the owner's reconnect check opens a fresh
      /// connection; otherwise it is Disconnected.
      /// </summary>
      public void Close(bool fullReset = false)
      {
         cleanupobs_?.Dispose();
         cleanupobs_ = null;
         CleanupSocket();
         State = fullReset ? ChannelState.TimedOut : ChannelState.Disconnected;
      }

      /// <summary>
      /// Queues the message on the poller thread, waiting up to a second for room to send it;
      /// the callback tells whether it went out.
      /// </summary>
      public void SendMessage(byte[] buffer, Action<bool> transmitted = null)
      {
         Send(buffer, transmitted, true);
      }

      /// <summary>
      /// As SendMessage, but the message is dropped at once when it cannot be sent.
      /// </summary>
      public void SendMessageNonblocking(byte[] buffer, Action<bool> transmitted = null)
      {
         Send(buffer, transmitted, false);
      }

      private void Send(byte[] buffer, Action<bool> transmitted, bool wait)
      {
         Task.Factory.StartNew(() =>
         {
            var socket = socket_;
            var sent = false;
            if (socket != null && !socket.IsDisposed && buffer != null)
            {
               try
               {
                  sent = wait ? socket.TrySendFrame(SendTimeout, buffer) : socket.TrySendFrame(buffer);
               }
               catch (Exception)
               {
                  sent = false;
               }
            }
            if (sent)
               Diagnostics.RecordTransmit();
            transmitted?.Invoke(sent);
         }, CancellationToken.None, TaskCreationOptions.None, poller_);
      }

      private void Socket_ReceiveReady(object sender, NetMQSocketEventArgs args)
      {
         var frames = new List<byte[]>();
         if (!args.Socket.TryReceiveMultipartBytes(ref frames, expectedFrameCount_) || frames.Count == 0)
            return;
         if (State == ChannelState.TimedOut)
            return;

         Diagnostics.RecordReceive();
         heartbeatCounter_ = 0;
         State = ChannelState.Connected;

         var serialized = frames[frames.Count - 1];
         Container rx;
         try
         {
            rx = ProtoSerializer.ProtoDeserialize<Container>(serialized);
         }
         catch
         {
            return;
         }
         if (rx.Type == ContainerType.MtPing || rx.Type == ContainerType.MtPingAcknowledge)
            return;

         var raw = new CommandSidebandMessageEventArgs(serialized, rx);
         RawMessageReceived?.Invoke(this, raw);
         if (!raw.Handled)
            MessageReceived?.Invoke(this, rx);
      }

      private void CleanupSocket()
      {
         var socket = socket_;
         socket_ = null;
         if (socket == null)
            return;
         socket.ReceiveReady -= Socket_ReceiveReady;
         try
         {
            if (socketAddedToPoller_)
               poller_.RemoveAndDispose(socket);
            else
               socket.Dispose();
         }
         catch (Exception)
         {
         }
         socketAddedToPoller_ = false;
      }

      public void Dispose()
      {
         if (disposed_)
            return;
         disposed_ = true;
         cleanupobs_?.Dispose();
         cleanupobs_ = null;
         CleanupSocket();
      }
   }
}
