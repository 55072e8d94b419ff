/*
 * Subscribes to the error, text and display topics on one SubscriberChannel and re-raises each
 * usable message as a RemoteMessageReceived event. The channel opens when the instance's service
 * list gains a descriptor of type "error". It closes when that descriptor is removed or when the
 * channel reports a timeout. On every tick of the timeout stream, a failed or timed-out channel is
 * reopened against the descriptor currently listed. Ready follows the result of each Open and is
 * cleared whenever the service is lost.
 */
using System;
using System.Linq;
using Bellefen.ProtocolBuffers;
using Bellefen.Service.Channels;
using NetMQ;
using NetMQ.Sockets;
using DynamicData;
using Bellefen.Core;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Bellefen.Service
{
    public class RemoteMessageService : ServiceBase, IRemoteMessageService, IDisposable
    {
        #region Fields

        /// <summary>
        /// This constant serves both as the first subscribed topic and as the service-descriptor
        /// type that selects which discovered endpoint to connect to.
        /// </summary>
        private const string REMOTE_MESSAGE_TYPE = "error";
        private const int REMOTE_MESSAGE_TIMEOUT_INTERVAL = 5;
        private readonly string[] REMOTE_MSG_TOPICS = { REMOTE_MESSAGE_TYPE, "text", "display" };

        private readonly IDisposable cleanup_;
        private readonly SubscriberChannel remoteMsgChannel_;

        private readonly BellefenInstance mtinstance_;

        #endregion


        #region Events

        public event EventHandler<RemoteMessageEventArgs> RemoteMessageReceived;

        #endregion


        //---------------------------------------------------------------------
        // Construction
        //---------------------------------------------------------------------
        #region Construction

        public RemoteMessageService(string name, bool required,
            IObservable<long> timeoutTickStream, NetMQPoller poller, BellefenInstance mtinstance)
            : base(name, required)
        {
            mtinstance_ = mtinstance ?? throw new ArgumentNullException(nameof(mtinstance));

            // Its Diagnostics object is the only entry this service exposes through
            // CommunicationChannels.
            remoteMsgChannel_ = new SubscriberChannel(REMOTE_MSG_TOPICS, poller, 2, timeoutTickStream, REMOTE_MESSAGE_TIMEOUT_INTERVAL, "message");
            SetCommunicationChannels(remoteMsgChannel_.Diagnostics);

            // A channel timeout is handled exactly like removal of the service: Ready goes false
            // and the channel is closed. The tick subscription below then reopens it.
            var timeoutSubscription = Observable.FromEventPattern(
                h => remoteMsgChannel_.TimedOut += h,
                h => remoteMsgChannel_.TimedOut -= h)
                .Subscribe(_ => LostService());

            var messageSubscription = Observable.FromEventPattern<Container>(
                h => remoteMsgChannel_.MessageReceived += h,
                h => remoteMsgChannel_.MessageReceived -= h)
                .Subscribe(RemoteMsg_MessageReceived);

            // Connect emits the items already in the cache as an initial set of Add changes. An
            // endpoint discovered before construction therefore still opens the channel.
            var svcSubscription = mtinstance.Services.Connect().Subscribe(ServiceList_Changed);

            var pingSubscription = timeoutTickStream.Subscribe(_ =>
            {
                if (remoteMsgChannel_ != null)
                {
                    if (remoteMsgChannel_.State == ChannelState.Failed || remoteMsgChannel_.State == ChannelState.TimedOut)
                    {
                        // Only the first descriptor whose type is "error" is used. If none is
                        // listed, the channel stays closed and Ready keeps its last value.
                        var svc = mtinstance_.Services.Items.FirstOrDefault(x => x.Type == REMOTE_MESSAGE_TYPE);
                        if (svc != null) Ready = remoteMsgChannel_.Open(svc.ResolvedUri);
                    }
                }
            });

            // Collecting the four subscriptions lets Dispose detach from the channel events, the
            // service list and the tick stream in one call.
            CompositeDisposable cleanup = new CompositeDisposable();
            cleanup.Add(timeoutSubscription);
            cleanup.Add(messageSubscription);
            cleanup.Add(svcSubscription);
            cleanup.Add(pingSubscription);

            cleanup_ = cleanup;
        }

        #endregion


        #region Callbacks

        /// <summary>
        /// Messages whose container type maps to None are ignored, as are messages with a null or
        /// empty Notes list. When Notes is null, rx.Notes?.Count &gt; 0 is false, because comparing
        /// a null int? yields false.
        /// </summary>
        private void RemoteMsg_MessageReceived(System.Reactive.EventPattern<Container> eh)
        {
            var rx = eh.EventArgs;

            var msgType = rx.Type.MapContainerTypeToRemoteMessageType();
            if (msgType != RemoteMessageType.None)
            {
                if (rx.Notes?.Count > 0)
                {
                    var args = new RemoteMessageEventArgs(msgType, rx.Notes);
                    RemoteMessageReceived?.Invoke(this, args);
                }
            }
        }

        /// <summary>
        /// An Add of an "error" descriptor opens the channel at its resolved URI and sets Ready
        /// from the result. A Remove of one runs LostService. Updates and other change reasons are
        /// ignored here, whereas StatusService reopens on any non-remove change.
        /// </summary>
        private void ServiceList_Changed(IChangeSet<ServiceDescriptor, string> changeset)
        {
            foreach (var ch in changeset)
            {
                if (ch.Reason == ChangeReason.Add)
                {
                    if (ch.Current.Type == REMOTE_MESSAGE_TYPE)
                    {
                        Ready = remoteMsgChannel_.Open(ch.Current.ResolvedUri);
                    }
                }
                else if (ch.Reason == ChangeReason.Remove)
                {
                    if (ch.Current.Type == REMOTE_MESSAGE_TYPE)
                    {
                        LostService();
                    }
                }
            }
        }

        #endregion


        #region Private methods

        /// <summary>
        /// This teardown is shared by the timeout handler and service removal.
        /// </summary>
        private void LostService()
        {
            Ready = false;
            remoteMsgChannel_.Close(true);
        }

        #endregion


        //---------------------------------------------------------------------
        // Disposable implementation
        //---------------------------------------------------------------------

        #region Implements IDisposable

        public void Dispose()
        {
            // Releases the four subscriptions, so the channel's events no longer reach this
            // instance's handlers.
            cleanup_.Dispose();
        }

        #endregion

    }
}
