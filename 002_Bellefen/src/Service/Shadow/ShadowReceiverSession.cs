/*
 * Attaches to the tp-shadow-v1 topic with a 16-byte receiver ID, receives a capture one MT_BLOB
 * frame at a time, and detaches on request. A one-second timer resends the subscribe request until
 * an accepted reply sets isAttached_, and faults and channel changes clear that flag so the next
 * tick subscribes again. Frames are validated on the transport's event thread and passed through a
 * one-slot queue to a long-running worker, which feeds ShadowArtifactReceiver and sends each reply
 * frame back. Completion is published from the send callback of a reply sent after the capture
 * completes, and detaching is allowed only once Completion has finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bellefen.ProtocolBuffers;
using Bellefen.Service.Channels;

namespace Bellefen.Service.Shadow
{
    /// <summary>
    /// Attachment and stop-and-wait receive session for shadow captures.
    /// Validated MT_BLOB bytes are queued one at a time; a worker runs the
    /// receiver and sends the progress replies.
    /// </summary>
    public sealed class ShadowReceiverSession : IDisposable
    {
        public ShadowReceiverSession(ICommandSidebandTransport transport,
                                     string bundleDirectory)
            : this(transport, bundleDirectory, CreateReceiverId())
        {
        }

        /// <summary>
        /// Builds both request envelopes once, hooks the transport events and starts the worker;
        /// nothing is sent until StartAsync or a Connected state change.
        /// </summary>
        public ShadowReceiverSession(ICommandSidebandTransport transport,
                                     string bundleDirectory,
                                     byte[] receiverId)
        {
            transport_ = transport ?? throw new ArgumentNullException(nameof(transport));
            receiver_ = new ShadowArtifactReceiver(bundleDirectory);
            if (receiverId == null || receiverId.Length != 16 || AllZero(receiverId))
                throw new ArgumentException("receiver ID must be exactly 16 nonzero bytes", nameof(receiverId));
            receiverId_ = (byte[])receiverId.Clone();
            subscribe_ = ShadowEnvelopeCodec.Subscribe(receiverId_, false);
            unsubscribe_ = ShadowEnvelopeCodec.Subscribe(receiverId_, true);

            transport_.SidebandMessageReceived += OnMessage;
            transport_.ChannelStateChanged += OnChannelStateChanged;
            worker_ = Task.Factory.StartNew(Worker, CancellationToken.None,
                                            TaskCreationOptions.LongRunning,
                                            TaskScheduler.Default);
        }

        public byte[] ReceiverId => (byte[])receiverId_.Clone();
        public bool IsAttached => isAttached_;
        public string LastFault { get; private set; }
        public Task Attached => attached_.Task;
        public Task<ShadowCaptureResult> Completion => completion_.Task;
        public event EventHandler<string> Faulted;
        public event EventHandler<ShadowCaptureResult> Completed;

        /// <summary>
        /// The timer fires at once, then every second. Because SendSubscribe does nothing while
        /// attached, the timer stays armed to re-attach after a fault or disconnect, and repeat
        /// calls reuse it.
        /// </summary>
        public Task StartAsync()
        {
            ThrowIfDisposed();
            if (retry_ == null)
                retry_ = new Timer(_ => SendSubscribe(), null,
                    TimeSpan.Zero, TimeSpan.FromSeconds(1.0));
            return Attached;
        }

        /// <summary>
        /// Allowed only once Completion has finished, whether by result, fault or cancellation; the
        /// returned task ends when the unsubscribe is accepted or refused.
        /// </summary>
        public Task DetachAsync()
        {
            ThrowIfDisposed();
            if (!completion_.Task.IsCompleted)
                throw new InvalidOperationException(
                    "an unfinished shadow transfer cannot be detached");
            detachRequested_ = true;
            BeginDetach();
            return detached_.Task;
        }

        /// <summary>
        /// Setting detaching_ and clearing isAttached_ makes SendSubscribe send the unsubscribe
        /// envelope, which the timer, if started, repeats until a reply stops it. Clearing
        /// recoveringRelease_ keeps later completion callbacks from starting this again.
        /// </summary>
        private void BeginDetach()
        {
            if (disposed_ || detached_.Task.IsCompleted)
                return;
            recoveringRelease_ = false;
            detaching_ = true;
            isAttached_ = false;
            SendSubscribe();
        }

        private void SendSubscribe()
        {
            if (!disposed_ && !isAttached_)
                transport_.SendSideband(detaching_ ? unsubscribe_ : subscribe_, null);
        }

        /// <summary>
        /// A new connection drops the attachment and resends the current request at once rather
        /// than waiting for the timer; losing the connection only clears the flag.
        /// </summary>
        private void OnChannelStateChanged(object sender, ChannelState state)
        {
            if (state == ChannelState.Connected)
            {
                isAttached_ = false;
                SendSubscribe();
            }
            else if (state == ChannelState.Disconnected ||
                     state == ChannelState.Failed ||
                     state == ChannelState.TimedOut)
            {
                isAttached_ = false;
            }
        }

        private void OnMessage(object sender, CommandSidebandMessageEventArgs args)
        {
            Container message = args.Message;
            // Messages on other topics are ignored and left unhandled.
            if (message == null || !message.ShouldSerializeTopic() ||
                message.Topic != ShadowEnvelopeCodec.Topic)
                return;
            args.Handled = true;
            try
            {
                if (message.Type == ContainerType.MT_METHOD_REPLY ||
                    message.Type == ContainerType.MT_RAW_REPLY)
                {
                    // detaching_ picks which request the reply must answer, so a stray reply to
                    // the other request returns false without rejection and is ignored.
                    bool accepted =
                        ShadowEnvelopeCodec.ValidateAttachmentResponse(
                            args.Serialized, message, receiverId_, detaching_,
                            out string rejection);
                    if (rejection != null)
                    {
                        // An unfinished-transfer refusal during detach is not fatal: the session
                        // re-subscribes with recoveringRelease_ set, and the worker restarts the
                        // detach once the final reply is transmitted.
                        if (detaching_ &&
                            string.Equals(rejection,
                                          "tp-shadow transfer is unfinished",
                                          StringComparison.Ordinal))
                        {
                            LastFault = rejection;
                            detaching_ = false;
                            recoveringRelease_ = true;
                            isAttached_ = false;
                            SendSubscribe();
                            return;
                        }
                        // Any other refusal fails the pending detach, or both attach and
                        // completion, and stops the timer without resubscribing.
                        var fault = new ShadowProtocolException(rejection);
                        if (detaching_)
                            detached_.TrySetException(fault);
                        else
                        {
                            attached_.TrySetException(fault);
                            completion_.TrySetException(fault);
                        }
                        retry_?.Change(Timeout.Infinite, Timeout.Infinite);
                        LogicalFault(fault, false);
                    }
                    else if (accepted)
                    {
                        LastFault = null;
                        if (detaching_)
                        {
                            isAttached_ = false;
                            detached_.TrySetResult(true);
                            retry_?.Change(Timeout.Infinite, Timeout.Infinite);
                        }
                        else
                        {
                            isAttached_ = true;
                            attached_.TrySetResult(true);
                        }
                    }
                    return;
                }
                if (message.Type != ContainerType.MT_BLOB)
                    throw new ShadowProtocolException(
                        "unexpected message type on shadow topic");
                // Frames are taken while attached, or during a detach once the capture is
                // complete, so late frames still reach the receiver.
                if (!isAttached_ &&
                    (!detaching_ ||
                     receiver_.CompletedCapture == null))
                    throw new ShadowProtocolException(
                        "MT_BLOB arrived before attachment completed");
                byte[] frame = ShadowEnvelopeCodec.ValidateBlob(
                    args.Serialized, message);
                // TryAdd fails at once when a frame is still waiting for the worker, which breaks
                // stop-and-wait and is reported as a fault.
                if (!queue_.TryAdd(frame))
                    throw new ShadowProtocolException(
                        "shadow stop-and-wait queue already contains a frame");
            }
            catch (Exception exception)
            {
                // Any failure here clears attachment and resends the current request at once.
                LogicalFault(exception, true);
            }
        }

        /// <summary>
        /// Frames are handled strictly one after another: each reply is sent before the next frame
        /// is taken, and a failure on one frame is reported without ending the loop. Only
        /// cancelling stop_ ends it.
        /// </summary>
        private void Worker()
        {
            try
            {
                foreach (byte[] transport in queue_.GetConsumingEnumerable(
                    stop_.Token))
                {
                    try
                    {
                        // Blob re-checks the size of the receiver's reply frame, so an
                        // out-of-range reply becomes a fault and is not sent.
                        byte[] response = ShadowEnvelopeCodec.Blob(
                            receiver_.Process(transport));
                        // Before the capture completes, replies are sent without a callback.
                        // Afterwards, completion is published only when the transport reports the
                        // reply transmitted, and a failed send publishes nothing.
                        if (receiver_.CompletedCapture == null)
                            transport_.SendSideband(response, null);
                        else
                            transport_.SendSideband(response, transmitted =>
                            {
                                if (!transmitted)
                                    return;
                                PublishCompletion();
                                // Begin the requested transition only after the
                                // final reply has been transmitted.
                                if (detachRequested_ && recoveringRelease_)
                                    BeginDetach();
                            });
                    }
                    catch (Exception exception)
                    {
                        LogicalFault(exception, true);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // The session was disposed.
            }
        }

        /// <summary>
        /// Idempotent under the lock on queue_, since every reply transmitted after completion
        /// calls it; the first call sets the result and raises Completed, swallowing handler
        /// exceptions.
        /// </summary>
        private void PublishCompletion()
        {
            lock (queue_)
            {
                if (completionPublished_)
                    return;
                completionPublished_ = true;
                var capture = receiver_.CompletedCapture;
                completion_.TrySetResult(capture);
                try { Completed?.Invoke(this, capture); } catch { }
            }
        }

        /// <summary>
        /// With resubscribe the current request goes out at once and the timer repeats it;
        /// exceptions from Faulted handlers are swallowed so they cannot break the caller.
        /// </summary>
        private void LogicalFault(Exception exception, bool resubscribe)
        {
            LastFault = exception.Message;
            isAttached_ = false;
            try { Faulted?.Invoke(this, LastFault); } catch { }
            if (resubscribe)
                SendSubscribe();
        }

        /// <summary>
        /// Continuations run asynchronously, so awaiting code never runs inline on the transport
        /// thread, the worker or inside PublishCompletion's lock.
        /// </summary>
        private static TaskCompletionSource<T> NewTcs<T>() =>
            new TaskCompletionSource<T>(
                TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Redraws in the all-zero case, which the constructor rejects.
        /// </summary>
        public static byte[] CreateReceiverId()
        {
            var result = new byte[16];
            using (var random =
                System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                do
                {
                    random.GetBytes(result);
                } while (AllZero(result));
            }
            return result;
        }

        private static bool AllZero(byte[] bytes)
        {
            foreach (byte value in bytes)
                if (value != 0)
                    return false;
            return true;
        }

        private void ThrowIfDisposed()
        {
            if (disposed_)
                throw new ObjectDisposedException(nameof(ShadowReceiverSession));
        }

        /// <summary>
        /// Order matters. Setting disposed_ first turns SendSubscribe into a no-op, and removing
        /// the timer and event hooks stops anything new from arriving. Pending tasks are then
        /// cancelled, with finished ones keeping their outcome. Last, the queue is closed and the
        /// worker given up to two seconds before the receiver and queue are disposed.
        /// </summary>
        public void Dispose()
        {
            if (disposed_)
                return;
            disposed_ = true;
            retry_?.Dispose();
            retry_ = null;
            transport_.SidebandMessageReceived -= OnMessage;
            transport_.ChannelStateChanged -= OnChannelStateChanged;
            // Only an attached session whose capture has completed unsubscribes.
            if (isAttached_ && completion_.Task.IsCompleted)
                transport_.SendSideband(unsubscribe_, null);
            attached_.TrySetCanceled();
            completion_.TrySetCanceled();
            detached_.TrySetCanceled();
            queue_.CompleteAdding();
            stop_.Cancel();
            try { worker_.Wait(TimeSpan.FromSeconds(2.0)); } catch { }
            receiver_.Dispose();
            queue_.Dispose();
            stop_.Dispose();
        }

        private readonly ICommandSidebandTransport transport_;
        private readonly ShadowArtifactReceiver receiver_;
        private readonly byte[] receiverId_;
        private readonly byte[] subscribe_;
        private readonly byte[] unsubscribe_;
        /// <summary>
        /// Capacity 1 is the stop-and-wait slot; OnMessage uses TryAdd, which fails instead of
        /// blocking when the slot is full.
        /// </summary>
        private readonly BlockingCollection<byte[]> queue_ =
            new BlockingCollection<byte[]>(1);
        private readonly CancellationTokenSource stop_ =
            new CancellationTokenSource();
        private readonly TaskCompletionSource<bool> attached_ = NewTcs<bool>();
        private readonly TaskCompletionSource<ShadowCaptureResult> completion_ =
            NewTcs<ShadowCaptureResult>();
        private readonly TaskCompletionSource<bool> detached_ = NewTcs<bool>();
        private readonly Task worker_;
        private Timer retry_;
        /// <summary>
        /// The volatile flags are written from the timer, transport events and worker callbacks.
        /// </summary>
        private volatile bool isAttached_;
        private bool completionPublished_;
        private volatile bool detaching_;
        private volatile bool detachRequested_;
        private volatile bool recoveringRelease_;
        private bool disposed_;
    }
}
