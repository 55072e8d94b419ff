/*
 * Keeps five status topics (motion, config, io, task and interp) up to date from one subscriber
 * channel bound to the service descriptor of type "status". Each incoming container updates
 * whichever topic sections it carries. Ready is then recomputed as the AND of all five topic Ready
 * flags, so the service is ready only once every topic is. Losing the service, by removal or by
 * channel timeout, clears all six flags and closes the channel, and each tick reopens a failed or
 * timed-out channel.
 */
using System;
using System.Linq;
using Bellefen.ProtocolBuffers;
using Bellefen.Core;
using Bellefen.Service.Channels;
using NetMQ;
using NetMQ.Sockets;
using DynamicData;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Bellefen.Core.Interface;

namespace Bellefen.Service
{
    public class StatusService : ServiceBase, IStatusService, IDisposable
    {
        #region Properties

        /// <summary>
        /// Topic objects are created once and live as long as the service. References to them stay
        /// valid across reconnects, since LostService only resets their Ready flags.
        /// </summary>
        public MotionStatusTopic MotionStatusTopic { get; } = new MotionStatusTopic();
        public MachineConfigTopic MachineConfigTopic { get; } = new MachineConfigTopic();
        public IoStatusTopic IoStatusTopic { get; } = new IoStatusTopic();
        public TaskStatusTopic TaskStatusTopic { get; } = new TaskStatusTopic();
        public InterpStatusTopic InterpStatusTopic { get; } = new InterpStatusTopic();

        #endregion


        #region Fields

        private const string STATUS_TYPE = "status";
        private const string MOTION_TOPIC = "motion";
        private const string CONFIG_TOPIC = "config";
        private const string IO_TOPIC = "io";
        private const string TASK_TOPIC = "task";
        private const string INTERP_TOPIC = "interp";
        /// <summary>
        /// The channel subscribes to these five topic names. STATUS_TYPE is used separately to pick
        /// the service descriptor and is also passed to the channel.
        /// </summary>
        private readonly string[] STATUS_TOPICS = { MOTION_TOPIC, CONFIG_TOPIC, IO_TOPIC, TASK_TOPIC, INTERP_TOPIC };
        private const int STATUS_TIMEOUT_INTERVAL = 5;


        /// <summary>
        /// Guards Dispose(bool) so that a second call does nothing.
        /// </summary>
        private bool disposed_;


        private readonly IDisposable cleanup_;
        private readonly SubscriberChannel statusChannel_;

        private readonly BellefenInstance mtinstance_;

        #endregion


        //-----------------------------------------------------------------------------
        // Construction
        //-----------------------------------------------------------------------------

        #region Construction

        public StatusService(string name, bool required,
            IObservable<long> timeoutTickStream, NetMQPoller poller, BellefenInstance mtinstance)
            : base(name, required)
        {
            mtinstance_ = mtinstance ?? throw new ArgumentNullException(nameof(mtinstance));

            // The channel's Diagnostics is the only entry registered for detailed diagnostics.
            statusChannel_ = new SubscriberChannel(STATUS_TOPICS, poller, 2, timeoutTickStream, STATUS_TIMEOUT_INTERVAL, STATUS_TYPE);
            SetCommunicationChannels(statusChannel_.Diagnostics);


            // A timeout triggers the same teardown as removing the service.
            var timeoutSubscription = Observable.FromEventPattern(
                h => statusChannel_.TimedOut += h,
                h => statusChannel_.TimedOut -= h)
                .Subscribe(_ => LostService());

            var messageSubscription = Observable.FromEventPattern<Container>(
                h => statusChannel_.MessageReceived += h,
                h => statusChannel_.MessageReceived -= h)
                .Subscribe(Status_MessageReceived);

            // Connect emits the existing descriptors as initial changes, so a status endpoint
            // found before construction is opened at once.
            var svcSubscription = mtinstance.Services.Connect().Subscribe(ServiceList_Changed);

            // This retry ignores the result of Open, leaving Ready to be driven only by incoming
            // messages.
            var pingSubscription = timeoutTickStream.Subscribe(_ => {
                if (statusChannel_ != null)
                {
                    if (statusChannel_.State == ChannelState.Failed || statusChannel_.State == ChannelState.TimedOut)
                    {
                        // The first listed "status" descriptor is used. With none listed, the
                        // channel stays down until one is added.
                        var svc = mtinstance_.Services.Items.FirstOrDefault(x => x.Type == STATUS_TYPE);
                        if (svc != null) statusChannel_.Open(svc.ResolvedUri);
                    }
                }
            });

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
        /// A single container can carry several sections, and each non-null one goes to its own
        /// topic. For example, if only config and motion have reported Ready so far, the service's
        /// Ready stays false until io, task and interp do too.
        /// </summary>
        private void Status_MessageReceived(System.Reactive.EventPattern<Container> eh)
        {
            var rx = eh.EventArgs;

            if (rx.EmcStatusConfig != null)
                MachineConfigTopic.UpdateFromPb(rx.EmcStatusConfig);

            if (rx.EmcStatusInterp != null)
                InterpStatusTopic.UpdateFromPb(rx.EmcStatusInterp);

            if (rx.EmcStatusIo != null)
                IoStatusTopic.UpdateFromPb(rx.EmcStatusIo);

            if (rx.EmcStatusTask != null)
                TaskStatusTopic.UpdateFromPb(rx.EmcStatusTask);

            if (rx.EmcStatusMotion != null)
                MotionStatusTopic.UpdateFromPb(rx.EmcStatusMotion);

            // Ready is recomputed on every message, including ones carrying no status section. A
            // flag cleared by LostService therefore stays false until every topic is Ready again.
            Ready = MachineConfigTopic.Ready &&
                    MotionStatusTopic.Ready &&
                    IoStatusTopic.Ready &&
                    TaskStatusTopic.Ready &&
                    InterpStatusTopic.Ready;
        }


        /// <summary>
        /// A Remove of a status descriptor tears the service down. Any other change to a status
        /// descriptor opens the channel at its current URI, unless the channel is already Connected
        /// or Connecting, so repeated changes do not reopen a live connection.
        /// </summary>
        private void ServiceList_Changed(IChangeSet<ServiceDescriptor, string> changeset)
        {
            foreach (var ch in changeset)
            {
                if (ch.Reason == ChangeReason.Remove)
                {
                    if (ch.Current.Type == STATUS_TYPE)
                    {
                        LostService();
                    }
                }
                else if (ch.Current.Type == STATUS_TYPE)
                {
                    if (statusChannel_.State != ChannelState.Connected && statusChannel_.State != ChannelState.Connecting)
                        statusChannel_.Open(ch.Current.ResolvedUri);
                }
            }
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Resetting each topic's Ready keeps the aggregate computed in Status_MessageReceived from
        /// turning true again on stale topic state after a reconnect.
        /// </summary>
        private void LostService()
        {
            Ready = false;
            MachineConfigTopic.Ready = false;
            MotionStatusTopic.Ready = false;
            IoStatusTopic.Ready = false;
            TaskStatusTopic.Ready = false;
            InterpStatusTopic.Ready = false;
            statusChannel_.Close(true);
        }

        #endregion


        #region IDisposable pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The subscriptions are released before the channel, detaching the handlers before it is
        /// disposed. With disposing false, nothing is released and only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();

                    statusChannel_.Dispose();
                }

                disposed_ = true;
            }
        }

        #endregion


    }
}
