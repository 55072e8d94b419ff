/*
 * Turns log messages published by a remote log service into LogEntryReceived events, using a NetMQ
 * subscriber channel on the "log" topic. When discovery adds a log service, the channel is opened
 * and Ready is set from the result of Open. A removal or a channel timeout runs LostService. Each
 * tick of the timeout stream reopens a Failed or TimedOut channel at the first discovered log
 * descriptor.
 */
using Bellefen.Core;
using Bellefen.Core.Objects.RemoteLog;
using Bellefen.ProtocolBuffers;
using Bellefen.Service.Channels;
using NetMQ;
using System;
using System.Linq;
using DynamicData;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Bellefen.Service
{
    public class RemoteLogService : ServiceBase, IRemoteLogService
    {
        private const string LOG_TYPE = "log";
        private readonly string[] LOG_TOPIC = { LOG_TYPE };
        /// <summary>
        /// Passed to the channel together with the shared tick stream.
        /// </summary>
        private const int LOG_TIMEOUT_INTERVAL = 5;

        private bool disposed_ = false;
        private readonly IDisposable cleanup_;

        private readonly SubscriberChannel logChannel_;
        private readonly BellefenInstance mtinstance_;

        public event EventHandler<RemoteLogEventArgs> LogEntryReceived;

        public RemoteLogService(
            String name, bool required,
            IObservable<long> timeoutTickStream,
            NetMQPoller poller,
            BellefenInstance mtinstance
            ) : base(name, required)
        {
            mtinstance_ = mtinstance ?? throw new ArgumentNullException(nameof(mtinstance));

            // Setup Log socket
            logChannel_ = new SubscriberChannel(
                LOG_TOPIC,
                poller,
                BellefenInstance.TopiclessRequest,
                timeoutTickStream,
                LOG_TIMEOUT_INTERVAL, null);

            // Register for log events
            IDisposable logChannel_Subscription1 = Observable.FromEventPattern(
                h => logChannel_.TimedOut += h,
                h => logChannel_.TimedOut -= h)
                .Subscribe(_ => LostService());

            IDisposable logChannel_Subscription2 = Observable.FromEventPattern<Container>(
                h => logChannel_.MessageReceived += h,
                h => logChannel_.MessageReceived -= h)
                .Subscribe(Log_MessageReceived);

            // Register for service discovery change events
            IDisposable instanceServices_SubscriberChanged_Subscription = mtinstance.Services.Connect().Subscribe(ServiceList_Changed);

            // Discovery only opens the channel when a log service is added, so this handler is
            // what retries after a later failure; Ready then follows whether the reopen succeeded.
            IDisposable timeoutSubscription = timeoutTickStream.Subscribe(_ =>
            {
                // Periodic connection retry for 2nd+ tries
                if (logChannel_ != null)
                {
                    if (logChannel_.State == ChannelState.Failed || logChannel_.State == ChannelState.TimedOut)
                    {
                        ServiceDescriptor serviceDescriptor = mtinstance_.Services.Items.FirstOrDefault(x => x.Type == LOG_TYPE);
                        if (serviceDescriptor != null)
                            Ready = logChannel_.Open(serviceDescriptor.ResolvedUri);
                    }
                }
            });

            cleanup_ = new CompositeDisposable(
                logChannel_Subscription1,
                logChannel_Subscription2,
                instanceServices_SubscriberChanged_Subscription,
                timeoutSubscription
                );
        }

        /// <summary>
        /// Only MtLogMessage containers produce an event. Origin and level are converted from
        /// protobuf enums by RemoteLogEnumMaps, while pid, tag and text pass through unchanged.
        /// </summary>
        private void Log_MessageReceived(System.Reactive.EventPattern<Container> eh) {
            Container rx = eh.EventArgs;

            if (rx.Type == ContainerType.MtLogMessage) {
                var log = rx.LogMessage;
                RemoteLogEventArgs new_log = new RemoteLogEventArgs(
                        RemoteLogEnumMaps.MapFromPbEnum(log.Origin),
                        log.Pid,
                        RemoteLogEnumMaps.MapFromPbEnum(log.Level),
                        log.Tag,
                        log.Text);

                LogEntryReceived?.Invoke(this, new_log);
            }
        }

        /// <summary>
        /// Only an Add opens the channel here; an Update for a log service is ignored, and a Remove
        /// closes the channel.
        /// </summary>
        private void ServiceList_Changed(IChangeSet<ServiceDescriptor, string> changeset) {
            foreach (var change in changeset) {
                if (change.Reason == ChangeReason.Add) {
                    if (change.Current.Type == LOG_TYPE) {
                        Ready = logChannel_.Open(change.Current.ResolvedUri);
                    }
                } else if (change.Reason == ChangeReason.Remove) {
                    if (change.Current.Type == LOG_TYPE) {
                        LostService();
                    }
                }
            }
        }

        /// <summary>
        /// The channel is closed but kept, so the tick handler can reopen it later.
        /// </summary>
        private void LostService() {
            Ready = false;
            logChannel_.Close(true);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Besides detaching the subscriptions, this also disposes the channel, which LostService
        /// only closes.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed_) {
                if (disposing) {
                    cleanup_.Dispose();
                    logChannel_.Dispose();
                }
                disposed_ = true;
            }
        }
    }
}
