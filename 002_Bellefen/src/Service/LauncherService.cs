/*
 * Keeps a live, observable table of remote launchers and sends start, kill and terminate commands
 * to them over two NetMQ channels found through service discovery. A subscriber channel on the
 * launcher topic receives full and incremental status updates, which Launcher_MessageReceived
 * merges into the launchers_ cache. A dealer channel carries serialized command containers out and
 * brings error replies back, which become CommandFailed events. Discovery changes open the
 * channels, and each tick of the timeout stream reopens any channel left Failed or TimedOut. A
 * timeout on either channel, or the removal of either service, runs LostService, which drops
 * Ready, closes both channels and empties the cache.
 */
using Bellefen.Core;
using Bellefen.ProtocolBuffers;
using Bellefen.Service.Channels;
using NetMQ;
using System;
using System.Linq;
using System.Collections.Generic;
using DynamicData;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Bellefen.Service
{
    public class LauncherService : ServiceBase, ILauncherService
    {
        /// <summary>
        /// Service type of the status feed in discovery; the same string is also the topic the
        /// subscriber channel filters on.
        /// </summary>
        private const string LAUNCHER_TYPE = "launcher";
        /// <summary>
        /// Service type of the command endpoint in discovery.
        /// </summary>
        private const string LAUNCHER_CMD_TYPE = "launchercmd";
        private readonly string[] LAUNCHER_TOPIC = { LAUNCHER_TYPE };
        /// <summary>
        /// Passed to both channels together with the shared tick stream.
        /// </summary>
        private const int LAUNCHER_TIMEOUT_INTERVAL = 5;

        /// <summary>
        /// Keyed by launcher Name, but every update below finds entries by Index.
        /// </summary>
        private readonly SourceCache<Launcher, String> launchers_;
        private readonly IDisposable cleanup_;

        /// <summary>
        /// Read-only view for consumers; entries appear only through full updates and all vanish at
        /// once in LostService.
        /// </summary>
        public IObservableCache<Launcher, string> Launchers => launchers_.AsObservableCache();


        private readonly DealerChannel launchercmdChannel_;
        private readonly SubscriberChannel launcherChannel_;

        private readonly BellefenInstance mtinstance_;

        /// <summary>
        /// Raised for error replies on the command channel, with the reply's notes joined line by
        /// line as the reason.
        /// </summary>
        public event EventHandler<LauncherCommandErrorEventArgs> CommandFailed;

        public LauncherService(
            String name, bool required,
            IObservable<long> timeoutTickStream,
            NetMQPoller poller,
            BellefenInstance mtinstance
            ) : base(name, required)
        { 
            mtinstance_ = mtinstance ?? throw new ArgumentNullException(nameof(mtinstance));

            // Created before any subscription below, since a message or discovery change that
            // arrives during construction runs a handler that uses it.
            launchers_ = new SourceCache<Launcher, string>(x => x.Name);

            // Setup Launcher (statuspoll) socket
            launcherChannel_ = new SubscriberChannel(
                LAUNCHER_TOPIC,
                poller,
                BellefenInstance.TopiclessRequest,
                timeoutTickStream,
                LAUNCHER_TIMEOUT_INTERVAL, null);

            // Register for launcher events
            IDisposable launcherChannel_Subscription1 = Observable.FromEventPattern(
                h => launcherChannel_.TimedOut += h,
                h => launcherChannel_.TimedOut -= h)
                .Subscribe(_ => LostService());

            IDisposable launcherChannel_Subscription2 = Observable.FromEventPattern<Container>(
                h => launcherChannel_.MessageReceived += h,
                h => launcherChannel_.MessageReceived -= h)
                .Subscribe(Launcher_MessageReceived);

            // Setup launchercmd socket
            launchercmdChannel_ = new DealerChannel(
                poller, 
                BellefenInstance.TopiclessRequest,
                timeoutTickStream,
                LAUNCHER_TIMEOUT_INTERVAL, null);

            // Register for launchercmd events
            IDisposable launchercmdChannel_Subscription1 = Observable.FromEventPattern(
                h => launchercmdChannel_.TimedOut += h,
                h => launchercmdChannel_.TimedOut -= h)
                .Subscribe(_ => LostService());

            IDisposable launchercmdChannel_Subscription2 = Observable.FromEventPattern<Container>(
                h => launchercmdChannel_.MessageReceived += h,
                h => launchercmdChannel_.MessageReceived -= h)
                .Subscribe(LauncherCmd_MessageReceived);

            // Register for service discovery change events
            IDisposable instanceServices_SubscriberChanged_Subscription = mtinstance_.Services.Connect().Subscribe(ServiceList_Changed);

            // Discovery only opens a channel when a matching service appears or changes, so this
            // tick handler is what retries a channel that failed or timed out later. It reopens
            // the channel at the first discovered descriptor of the matching type and does nothing
            // if none is listed.
            IDisposable timeoutSubscription = timeoutTickStream.Subscribe(_ =>
            {
                // Periodic connection retry for 2nd+ tries
                if (launcherChannel_ != null)
                {
                    if (launcherChannel_.State == ChannelState.Failed || launcherChannel_.State == ChannelState.TimedOut)
                    {
                        ServiceDescriptor serviceDescriptor = mtinstance_.Services.Items.FirstOrDefault(x => x.Type == LAUNCHER_TYPE);
                        if (serviceDescriptor != null)
                            launcherChannel_.Open(serviceDescriptor.ResolvedUri);
                    }
                }

                if (launchercmdChannel_ != null)
                {
                    if (launchercmdChannel_.State == ChannelState.Failed || launchercmdChannel_.State == ChannelState.TimedOut)
                    {
                        ServiceDescriptor serviceDescriptor = mtinstance_.Services.Items.FirstOrDefault(x => x.Type == LAUNCHER_CMD_TYPE);
                        if (serviceDescriptor != null)
                            launchercmdChannel_.Open(serviceDescriptor.ResolvedUri);
                    }
                }
            });

            // Disposing this detaches all six subscriptions, so no handler runs on a message,
            // timeout, discovery change or tick afterwards.
            cleanup_ = new CompositeDisposable(
                launcherChannel_Subscription1,
                launcherChannel_Subscription2,
                launchercmdChannel_Subscription1,
                launchercmdChannel_Subscription2,
                instanceServices_SubscriberChanged_Subscription,
                timeoutSubscription
                );

        }

        /// <summary>
        /// Only the launcher's Index is used; the rest of the object is not consulted.
        /// </summary>
        public void StartLauncher(Launcher l) {
            StartLauncher(l.Index);
        }
        /// <summary>
        /// Each command is a Container with only Type and Index set, serialized and sent on the
        /// dealer channel. Replies arrive asynchronously, and only errors come back to callers,
        /// through CommandFailed. Kill and terminate below follow the same shape.
        /// </summary>
        public void StartLauncher(int index) {
            var container = new Container {
                    Type = ContainerType.MtLauncherStart,
                    Index = index
            };

            launchercmdChannel_.SendMessage(ProtoSerializer.ProtoSerialize(container));
        }

        public void KillLauncher(Launcher l) {
            KillLauncher(l.Index);
        }
        public void KillLauncher(int index) {
            var container = new Container {
                    Type = ContainerType.MtLauncherKill,
                    Index = index
                };

            launchercmdChannel_.SendMessage(ProtoSerializer.ProtoSerialize(container));
        }

        public void TerminateLauncher(Launcher l) {
            TerminateLauncher(l.Index);
        }
        public void TerminateLauncher(int index) {
            var container = new Container {
                    Type = ContainerType.MtLauncherTerminate,
                    Index = index
                };

            launchercmdChannel_.SendMessage(ProtoSerializer.ProtoSerialize(container));
        }

        /// <summary>
        /// Any reply type other than the two error types is ignored, so a successful command raises
        /// no event.
        /// </summary>
        private void LauncherCmd_MessageReceived(System.Reactive.EventPattern<Container> eh)
        {
            var rx = eh.EventArgs;
            if (rx is null)
                return;

            if (rx.Type == ContainerType.MtError ||
                rx.Type == ContainerType.MtLauncherError)
            {
                // Example: notes "exit 1" and "not found" give a two-line reason.
                string reason = String.Join(Environment.NewLine, rx.Notes);
                CommandFailed?.Invoke(this, new LauncherCommandErrorEventArgs(reason));
            }
        }

        /// <summary>
        /// Full updates can add launchers and refresh existing ones, while incremental updates only
        /// refresh launchers already in the cache. Either kind sets Ready once its launcher list is
        /// non-null, even if that list is empty. Launchers absent from a full update stay in the
        /// cache; only LostService removes entries.
        /// </summary>
        private void Launcher_MessageReceived(System.Reactive.EventPattern<Container> eh)
        {
            var rx = eh.EventArgs;
            if (rx is null)
                return;

            if (rx.Type == ContainerType.MtLauncherFullUpdate) {
                if (rx.Launchers != null) {
                    // All changes made inside one Edit reach subscribers as a single change set.
                    launchers_.Edit(innercache => {
                        foreach (var l in rx.Launchers) {
                            var outputs = ToOutputLines(l);

                            // Matched by Index, not by the cache key.
                            Launcher launcher = launchers_.Items.Where(x => x.Index == l.Index).FirstOrDefault();
                            if (launcher != null) {
                                // Full updates pass true to ApplyOutput, incremental ones pass
                                // false.
                                launcher.ApplyOutput(outputs, true);

                                // Each status field is copied only when its ShouldSerialize check
                                // returns true; otherwise the launcher keeps its previous value.
                                if (l.ShouldSerializeRunning())
                                    launcher.Running = l.Running;
                                
                                if (l.ShouldSerializeTerminating())
                                    launcher.Terminating = l.Terminating;

                                if (l.ShouldSerializeReturncode())
                                    launcher.ReturnCode = l.Returncode;

                                launcher.MarkUpdated();
                            } else {
                                LauncherFile image = null;

                                // The image is kept only when both Image and its Blob are present;
                                // otherwise the launcher gets null.
                                if (l.Image != null)
                                    if (l.Image.Blob != null)
                                        image = new LauncherFile(l.Image.Name, l.Image.Blob);

                                launcher = new Launcher(l.Index, l.Name, l.Description, l.Info.Manufacturer, l.Info.Model, l.Info.Type, l.Info.Variant, l.Priority, image, l.Shell, l.Workdir, l.Command);

                                // A new launcher takes all three status values as received, with
                                // no ShouldSerialize checks.
                                launcher.Running = l.Running;
                                launcher.Terminating = l.Terminating;
                                launcher.ReturnCode = l.Returncode;
                                launcher.ApplyOutput(outputs, true);
                                launcher.MarkUpdated();
                                // The only place launchers enter the cache.
                                innercache.AddOrUpdate(launcher);
                            }
                        }
                    });

                    Ready = true;
                }


            } else if (rx.Type == ContainerType.MtLauncherIncrementalUpdate) {
                if (rx.Launchers != null) {
                    launchers_.Edit(innercache => {
                        foreach (var l in rx.Launchers) {
                            var outputs = ToOutputLines(l);

                            // An index not yet in the cache is skipped, so a launcher first seen
                            // in an incremental update stays absent until the next full update.
                            Launcher launcher = launchers_.Items.Where(x => x.Index == l.Index).FirstOrDefault();
                            if (launcher != null) {
                                launcher.ApplyOutput(outputs, false);

                                if (l.ShouldSerializeRunning())
                                    launcher.Running = l.Running;

                                if (l.ShouldSerializeTerminating())
                                    launcher.Terminating = l.Terminating;

                                if (l.ShouldSerializeReturncode())
                                    launcher.ReturnCode = l.Returncode;

                                launcher.MarkUpdated();
                            }
                        }
                    });

                    Ready = true;
                }
            }
        }

        /// <summary>
        /// Select is deferred, so the mapping to LauncherOutputLine (index and text) runs only when
        /// the sequence is enumerated.
        /// </summary>
        private static IEnumerable<LauncherOutputLine> ToOutputLines(ProtocolBuffers.Launcher launcher)
        {
            return launcher.Outputs.Select(x => new LauncherOutputLine(x.Index, x.Line));
        }

        /// <summary>
        /// Removal of either launcher service tears down both channels. Any other change reason for
        /// a matching type, such as Add or Update, opens that channel at the descriptor's resolved
        /// URI unless it is already Connected or Connecting. Example: an Add for "launchercmd"
        /// while the dealer channel is Failed opens it, but the same Add while it is Connecting
        /// does nothing.
        /// </summary>
        private void ServiceList_Changed(IChangeSet<ServiceDescriptor, string> changeset) {
            foreach (var change in changeset) {
                if (change.Reason == ChangeReason.Remove) {
                    if (change.Current.Type == LAUNCHER_TYPE || change.Current.Type == LAUNCHER_CMD_TYPE) {
                        LostService();
                    }

                } else if (change.Current.Type == LAUNCHER_CMD_TYPE && launchercmdChannel_.State != ChannelState.Connected && launchercmdChannel_.State != ChannelState.Connecting) {
                    launchercmdChannel_.Open(change.Current.ResolvedUri);
                } else if (change.Current.Type == LAUNCHER_TYPE && launcherChannel_.State != ChannelState.Connected && launcherChannel_.State != ChannelState.Connecting) {
                    launcherChannel_.Open(change.Current.ResolvedUri);
                }
            }
        }

        /// <summary>
        /// Shared by channel timeouts and service removal. Both channels go down together, so the
        /// tick handler must reopen each one, and clearing the cache tells subscribers that every
        /// launcher is gone.
        /// </summary>
        private void LostService() {
            Ready = false;
            launcherChannel_.Close(true);
            launchercmdChannel_.Close(true);
            launchers_.Clear();
        }

        public void Dispose() {
            cleanup_.Dispose();
        }
    }
}
