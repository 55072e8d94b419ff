/*
 * Represents one discovered host and gives a live view of the services that belong to it. The
 * discovery constructor filters a shared service cache down to entries whose hostname, host UUID
 * and IP address all match this host. The parameterless constructor gives an empty cache keyed by
 * service name.
 */
namespace Bellefen.Core
{
    using System;
    using DynamicData;

    public class BellefenInstance : IDisposable
    {
        public IObservableCache<ServiceDescriptor, string> Services { get; }
        public string Hostname { get; }
        public string IpAddress { get; }
        public string Uuid { get; set; }

        /// <summary>
        /// Frames expected per message on the launcher and log channels.
        /// </summary>
        public const int TopiclessRequest = 1;

        /// <summary>
        /// An instance not found yet: it lists no services.
        /// </summary>
        public BellefenInstance()
        {
            Services = new SourceCache<ServiceDescriptor, string>(svc => svc.Name).AsObservableCache();
        }

        public BellefenInstance(string hostname, string ip, string uuid, IObservableCache<ServiceDescriptor, string> broadcastServicesCache)
        {
            Hostname = hostname;
            IpAddress = ip;
            Uuid = uuid;

            // The filter captures the constructor's hostname and uuid arguments, so setting Uuid
            // later does not change which services appear.
            Services = broadcastServicesCache
                .Connect()
                .Filter(svc => svc.Hostname == hostname && svc.HostUuid == uuid && svc.IPAddress == IpAddress)
                .AsObservableCache();
        }

        public void Dispose()
        {
        }
    }
}
