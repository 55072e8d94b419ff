/*
 * Holds the client side of a remote controller's services. One constructor uses network service
 * discovery and the other uses a fixed cache of services; both share a poller and a one-second
 * published tick. StartEarlyServices connects the tick, runs the poller and starts discovery when
 * there is a discovery manager. RegisterLateServices then builds each remote service over that
 * tick, poller and a given instance. StopRemoteServices disposes the watcher scope, and
 * StopRemotePoller stops the poller separately.
 */
using DynamicData;
using Bellefen.Core;
using Bellefen.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Solsarel.Mint.Scopes
{
    public class RemoteServiceScope
    {
        public RemoteServiceScope(ServiceDiscoverySettings serviceDiscoverySettings)
        {
            Poller = new NetMQ.NetMQPoller();

            if (serviceDiscoverySettings == null)
                throw new ArgumentNullException(nameof(serviceDiscoverySettings));

            // Publish keeps the interval from ticking until Connect, so every service built later
            // shares this one timer and sees no ticks before StartEarlyServices.
            ServiceTick = Observable.Interval(TimeSpan.FromSeconds(1)).Publish();
            // Only this constructor creates a discovery manager, so it stays null for scopes built
            // from direct services.
            ServiceDiscoveryManager = new ServiceDiscoveryManager(serviceDiscoverySettings, ServiceTick, 5);
        }

        public RemoteServiceScope(IObservableCache<ServiceDescriptor, string> directServices)
        {
            Poller = new NetMQ.NetMQPoller();
            // Only this constructor sets the direct cache, which CreateDirectInstance requires.
            directServices_ = directServices ?? throw new ArgumentNullException(nameof(directServices));
            ServiceTick = Observable.Interval(TimeSpan.FromSeconds(1)).Publish();
        }

        private IObservableCache<ServiceDescriptor, string> directServices_;

        private IConnectableObservable<long> ServiceTick { get; }

        public NetMQ.NetMQPoller Poller { get; }

        public ServiceDiscoveryManager ServiceDiscoveryManager { get; }

        public ILauncherService LauncherService { get; private set; }
        public ICommandService CommandService { get; private set; }
        public StatusService StatusService { get; private set; }

        public HalRemoteService HalService { get; private set; }
        public IRemoteMessageService RemoteMessageService { get; private set; }
        public IEnumerable<IService> RequiredServices { get; private set; }

        /// <summary>
        /// The controller's file service; not required, so the other services start without it.
        /// </summary>
        public IRemoteFileService FileClient { get; private set; }

        /// <summary>
        /// The local EtherCAT master configuration that is uploaded to the controller.
        /// </summary>
        public FileInfo MksConfigFileObservable { get; set; }

        public EthercatRemoteConfig MksRemoteConfig { get; } = new EthercatRemoteConfig();

        /// <summary>
        /// The item the controller lists once the local EtherCAT configuration has arrived.
        /// </summary>
        public RemoteFileItem MksLocalFileItemObservable =>
            MksConfigFileObservable == null ? null : RemoteFileItem.FromLocalFile(MksConfigFileObservable);

        /// <summary>
        /// Local and remote directories kept in step with the controller.
        /// </summary>
        public List<RemoteDirectoryMap> DirMapIrp { get; } = new List<RemoteDirectoryMap>();

        public RemoteNcWatcherScope NcFilesWatcherScope { get; set; }

        public void StartEarlyServices()
        {
            // The null-conditional below skips discovery for direct-service scopes, where no
            // manager exists.
            ServiceTick.Connect();
            Poller.RunAsync();
            ServiceDiscoveryManager?.Start();
        }

        public BellefenInstance CreateDirectInstance(string hostname, string ipAddress, string uuid)
        {
            // Scopes built from discovery settings have no direct cache, so asking them for a
            // direct instance throws instead of passing null on.
            if (directServices_ == null)
                throw new InvalidOperationException("This remote service scope was not created with direct services.");

            return new BellefenInstance(hostname, ipAddress, uuid, directServices_);
        }

        public void StopRemoteServices()
        {
            // Only the watcher scope is disposed here; the poller keeps running until
            // StopRemotePoller is called.
            NcFilesWatcherScope?.Dispose();
        }

        public void RegisterLateServices(IEnumerable<HalComponent> halComponents, BellefenInstance minstance)
        {
            // Every service built in this method shares the same instance. Each one except the
            // file service also shares the tick and poller, so StartEarlyServices must already
            // have run for them to receive ticks. The launcher is built here but is not placed in
            // RequiredServices.
            LauncherService = new LauncherService("launcher", true, ServiceTick, Poller, minstance);
            CommandService = new CommandService("command", true, ServiceTick, Poller, minstance);
            StatusService = new StatusService("status", true, ServiceTick, Poller, minstance);
            RemoteMessageService = new RemoteMessageService("message", true, ServiceTick, Poller, minstance);

            HalService = new HalRemoteService("hal", true, halComponents, ServiceTick, Poller, minstance);
            // The file service gets neither tick nor poller and is built with false, matching its
            // absence from RequiredServices.
            FileClient = new RemoteFileService("file", false, minstance);

            RequiredServices = new List<IService> {
                StatusService,
                CommandService,
                RemoteMessageService,
                HalService
            };
        }

        public void StopRemotePoller()
        {
            // Stop runs only while the poller is running, so calling this before
            // StartEarlyServices, or a second time, does nothing.
            if (Poller != null && Poller.IsRunning)
            {
                Poller.Stop();
            }
        }
    }
}
