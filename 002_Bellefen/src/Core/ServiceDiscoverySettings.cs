/*
 * Holds the validated configuration for directed DNS-SD queries: the IPv4 network and mask, the
 * one target host to accept replies from, the service name, port, retry count and per-query
 * timeout. The constructor rejects bad values up front and precomputes the masked network so that
 * IPInNetwork is cheap. The resolver uses that check on the local address, and the transport reads
 * the port, retries, timeout and target.
 */
namespace Bellefen.Core
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    public class ServiceDiscoverySettings
    {
        public const int DefaultDnsPort = 5353;
        public const string DefaultServiceName = "_machinekit._tcp.local.";

        /// <summary>
        /// The network address ANDed with the mask, one int per octet, compared against masked
        /// candidates.
        /// </summary>
        private readonly int[] networkMaskedBytes_;
        private readonly byte[] subnetBytes_;

        public IPAddress Network { get; }
        public IPAddress SubnetMask { get; }
        public IPAddress TargetAddress { get; }
        public string ServiceName { get; }
        public int DnsPort { get; }
        public int Retries { get; }
        public TimeSpan QueryTimeout { get; }

        public ServiceDiscoverySettings(
            IPAddress ipv4network,
            IPAddress ipv4subnetmask,
            IPAddress targetAddress,
            string serviceName = DefaultServiceName,
            int dnsPort = DefaultDnsPort,
            int retries = 1,
            TimeSpan? queryTimeout = null)
        {
            // The mask is read first because the network bytes below are masked with it, and the
            // target check needs both arrays filled.
            SubnetMask = RequireIpv4(ipv4subnetmask, nameof(ipv4subnetmask));
            subnetBytes_ = SubnetMask.GetAddressBytes();

            Network = RequireIpv4(ipv4network, nameof(ipv4network));
            byte[] networkBytes = Network.GetAddressBytes();
            networkMaskedBytes_ = new int[]
            {
                networkBytes[0] & subnetBytes_[0],
                networkBytes[1] & subnetBytes_[1],
                networkBytes[2] & subnetBytes_[2],
                networkBytes[3] & subnetBytes_[3],
            };

            TargetAddress = RequireIpv4(targetAddress, nameof(targetAddress));
            if (!IPInNetwork(TargetAddress))
            {
                throw new ArgumentOutOfRangeException(nameof(targetAddress), targetAddress, "Target address must be in the configured network");
            }

            if (String.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentException("DNS-SD service name is required", nameof(serviceName));
            }
            ServiceName = serviceName;

            if (dnsPort <= 0 || dnsPort > 65535)
            {
                throw new ArgumentOutOfRangeException(nameof(dnsPort), dnsPort, "DNS port must be between 1 and 65535");
            }
            DnsPort = dnsPort;

            if (retries < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(retries), retries, "Retry count cannot be negative");
            }
            // Retries counts extra attempts, so the default of 1 gives the transport two tries per
            // query.
            Retries = retries;

            QueryTimeout = queryTimeout ?? TimeSpan.FromMilliseconds(500);
            if (QueryTimeout <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(queryTimeout), QueryTimeout, "Query timeout must be greater than zero");
            }
        }

        public bool IPInNetwork(IPAddress ip)
        {
            if (ip is null)
            {
                return false;
            }

            byte[] ipBytes = ip.GetAddressBytes();
            // Non-IPv4 addresses return false before any octet is compared, so 16-byte IPv6 arrays
            // never reach the indexing.
            return ip.AddressFamily == AddressFamily.InterNetwork &&
                   networkMaskedBytes_[0] == (ipBytes[0] & subnetBytes_[0]) &&
                   networkMaskedBytes_[1] == (ipBytes[1] & subnetBytes_[1]) &&
                   networkMaskedBytes_[2] == (ipBytes[2] & subnetBytes_[2]) &&
                   networkMaskedBytes_[3] == (ipBytes[3] & subnetBytes_[3]);
        }

        /// <summary>
        /// Used for all three address arguments. A null address throws ArgumentNullException and
        /// any non-IPv4 family throws ArgumentOutOfRangeException.
        /// </summary>
        private static IPAddress RequireIpv4(IPAddress address, string parameterName)
        {
            if (address == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentOutOfRangeException(parameterName, address, "IPv4 addresses only");
            }

            return address;
        }
    }
}
