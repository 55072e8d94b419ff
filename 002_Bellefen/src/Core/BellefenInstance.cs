namespace Bellefen.Core
{
    using System;
    using DynamicData;

    /// <summary>
    /// Live view of the shared service cache, narrowed to services whose hostname, host uuid and IP
    /// address all equal this instance's values, compared case-sensitively.
    /// </summary>
    public class BellefenInstance : IDisposable
    {
        public IObservableCache<ServiceDescriptor, string> Services { get; }
        public string Hostname { get; }
        public string IpAddress { get; }
        public string Uuid { get; }

        public BellefenInstance(string hostname, string ip, string uuid, IObservableCache<ServiceDescriptor, string> broadcastServicesCache)
        {
            Hostname = hostname;
            IpAddress = ip;
            Uuid = uuid;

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
