/*
 * Finds DNS-SD service instances on one host by sending mDNS queries from a chosen local address
 * and turning the replies into ServiceDescriptor objects. ResolveAsync asks the transport for PTR
 * records of the configured service name. For each instance name it finds, it sends SRV and TXT
 * queries only when earlier replies lack those records. All collected messages then go to
 * CreateDescriptors, which pairs each instance's SRV and TXT data, checks them against the
 * configured target address, and builds descriptors whose resolved URI has the host name replaced
 * by that address.
 */
namespace Bellefen.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Makaretu.Dns;

    internal sealed class DirectedDnsSdResolver
    {
        private readonly ServiceDiscoverySettings settings_;
        private readonly DomainName serviceName_;
        private readonly IDnsSdQueryTransport transport_;

        public DirectedDnsSdResolver(ServiceDiscoverySettings settings)
            : this(settings, new ScopedMdnsQueryTransport(settings))
        {
        }

        internal DirectedDnsSdResolver(ServiceDiscoverySettings settings, IDnsSdQueryTransport transport)
        {
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));
            transport_ = transport ?? throw new ArgumentNullException(nameof(transport));
            serviceName_ = new DomainName(settings.ServiceName);
        }

        public async Task<IReadOnlyList<ServiceDescriptor>> ResolveAsync(IPAddress localAddress, CancellationToken cancellationToken = default)
        {
            if (localAddress == null)
            {
                throw new ArgumentNullException(nameof(localAddress));
            }

            // The local address must lie in the configured network, because the transport binds to
            // it and joins the multicast group on it.
            if (!settings_.IPInNetwork(localAddress))
            {
                throw new ArgumentOutOfRangeException(nameof(localAddress), localAddress, "Local address must be in the configured network");
            }

            List<Message> responses = new List<Message>();
            IReadOnlyList<Message> ptrResponses = await transport_.QueryAsync(
                localAddress,
                serviceName_,
                DnsType.PTR,
                cancellationToken).ConfigureAwait(false);

            // No PTR reply across the transport's retries means there are no instances, so no SRV
            // or TXT queries are sent.
            if (ptrResponses.Count == 0)
            {
                return Array.Empty<ServiceDescriptor>();
            }

            responses.AddRange(ptrResponses);
            List<ResourceRecord> records = GetRecords(responses).ToList();
            List<DomainName> serviceInstanceNames = GetServiceInstanceNames(records).ToList();

            foreach (DomainName instanceName in serviceInstanceNames)
            {
                // GetRecords scans the answer, authority and additional sections, so SRV and TXT
                // may already be present from an earlier reply. A directed query is sent only when
                // the record for this instance is absent.
                if (!records.OfType<SRVRecord>().Any(record => record.Name == instanceName))
                {
                    IReadOnlyList<Message> srvResponses = await transport_.QueryAsync(
                        localAddress,
                        instanceName,
                        DnsType.SRV,
                        cancellationToken).ConfigureAwait(false);
                    responses.AddRange(srvResponses);
                }

                // Records are rebuilt after the SRV query so that the TXT check also sees anything
                // that reply carried.
                records = GetRecords(responses).ToList();
                if (!records.OfType<TXTRecord>().Any(record => record.Name == instanceName))
                {
                    IReadOnlyList<Message> txtResponses = await transport_.QueryAsync(
                        localAddress,
                        instanceName,
                        DnsType.TXT,
                        cancellationToken).ConfigureAwait(false);
                    responses.AddRange(txtResponses);
                }

                records = GetRecords(responses).ToList();
            }

            // No A query is ever sent, so address records come only from what the replies above
            // happened to include.
            return CreateDescriptors(responses);
        }

        internal IReadOnlyList<ServiceDescriptor> CreateDescriptors(IEnumerable<Message> responses)
        {
            if (responses == null)
            {
                throw new ArgumentNullException(nameof(responses));
            }

            List<ResourceRecord> records = GetRecords(responses).ToList();
            List<ServiceDescriptor> descriptors = new List<ServiceDescriptor>();

            foreach (DomainName instanceName in GetServiceInstanceNames(records))
            {
                // Among usable SRV records for the instance, the lowest Priority wins and ties go
                // to the highest Weight. For example, (priority 0, weight 5) beats both (0, 1) and
                // (10, 50).
                SRVRecord? srv = records
                    .OfType<SRVRecord>()
                    .Where(record => record.Name == instanceName && record.Target != null && record.Port > 0)
                    .OrderBy(record => record.Priority)
                    .ThenByDescending(record => record.Weight)
                    .FirstOrDefault();
                TXTRecord? txt = records
                    .OfType<TXTRecord>()
                    .FirstOrDefault(record => record.Name == instanceName);

                // An instance missing either record is skipped rather than reported with partial
                // data.
                if (srv == null || txt == null)
                {
                    continue;
                }

                List<IPAddress> targetAddresses = records
                    .OfType<ARecord>()
                    .Where(record => record.Name == srv.Target)
                    .Select(record => record.Address)
                    .Where(address => address != null)
                    .ToList();
                // If any A records name the SRV target, one of them must equal the configured
                // target address. With no A records at all, the instance is still accepted.
                if (targetAddresses.Count > 0 && !targetAddresses.Contains(settings_.TargetAddress))
                {
                    continue;
                }

                Dictionary<string, string> properties = ParseTxtProperties(txt.Strings);
                // The TXT keys dsn, uuid, instance and service are all required and must be
                // non-blank. The dsn must also match the SRV record.
                if (!properties.TryGetValue("dsn", out string? dsn)
                    || string.IsNullOrWhiteSpace(dsn)
                    || !properties.TryGetValue("uuid", out string? hostUuid)
                    || string.IsNullOrWhiteSpace(hostUuid)
                    || !properties.TryGetValue("instance", out string? instance)
                    || string.IsNullOrWhiteSpace(instance)
                    || !properties.TryGetValue("service", out string? serviceType)
                    || string.IsNullOrWhiteSpace(serviceType)
                    || !TryResolveDsn(dsn!, srv, out string? resolvedUri))
                {
                    continue;
                }

                // Uri keeps the announced dsn and ResolvedUri carries the address form. IPAddress
                // is always the configured target, not any A record.
                descriptors.Add(new ServiceDescriptor
                {
                    Hostname = ToAbsoluteName(srv.Target!),
                    IPAddress = settings_.TargetAddress.ToString(),
                    HostUuid = hostUuid!,
                    Type = serviceType!,
                    Name = instanceName.ToString(),
                    Uuid = instance!,
                    Uri = dsn!,
                    ResolvedUri = resolvedUri!,
                    Port = srv.Port,
                });
            }

            return descriptors;
        }

        private IEnumerable<DomainName> GetServiceInstanceNames(IEnumerable<ResourceRecord> records)
        {
            // Yields each distinct instance name announced by PTR records owned by the service
            // name, so repeated replies do not create duplicate descriptors.
            return records
                .OfType<PTRRecord>()
                .Where(record => record.Name == serviceName_ && IsServiceInstanceName(record.DomainName))
                .Select(record => record.DomainName!)
                .Distinct();
        }

        private bool IsServiceInstanceName(DomainName? name)
        {
            // The name must be exactly one label below the service name. With
            // "_machinekit._tcp.local." (three labels), "Mill._machinekit._tcp.local." passes,
            // while deeper or unrelated names are ignored.
            return name != null
                && name.Labels.Count == serviceName_.Labels.Count + 1
                && name.IsSubdomainOf(serviceName_);
        }

        private static IEnumerable<ResourceRecord> GetRecords(IEnumerable<Message> responses)
        {
            // Flattens the answer, authority and additional records of every non-null message into
            // one sequence.
            return responses
                .Where(response => response != null)
                .SelectMany(response => response.Answers.Concat(response.AuthorityRecords).Concat(response.AdditionalRecords));
        }

        private static Dictionary<string, string> ParseTxtProperties(IEnumerable<string>? strings)
        {
            // Keys compare ignoring case, so "DSN=..." satisfies a lookup for "dsn".
            Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (strings == null)
            {
                return properties;
            }

            foreach (string entry in strings)
            {
                if (string.IsNullOrEmpty(entry))
                {
                    continue;
                }

                int separator = entry.IndexOf('=');
                // Entries with no '=' or with an empty key (a leading '=') are dropped.
                if (separator <= 0)
                {
                    continue;
                }

                // Splits at the first '=' only, so "a=b=c" stores "b=c" under "a". A repeated key
                // keeps its last value.
                properties[entry.Substring(0, separator)] = entry.Substring(separator + 1);
            }

            return properties;
        }

        private bool TryResolveDsn(string dsn, SRVRecord srv, out string? resolvedUri)
        {
            resolvedUri = null;
            if (string.IsNullOrWhiteSpace(dsn) || !Uri.TryCreate(dsn, UriKind.Absolute, out Uri? uri))
            {
                return false;
            }

            string targetName = srv.Target!.ToString();
            if (!string.Equals(uri.Host.TrimEnd('.'), targetName.TrimEnd('.'), StringComparison.OrdinalIgnoreCase)
                || uri.Port != srv.Port)
            {
                return false;
            }

            // The first case-insensitive occurrence of the host text in the raw string is the one
            // replaced.
            int hostIndex = dsn.IndexOf(uri.Host, StringComparison.OrdinalIgnoreCase);
            if (hostIndex < 0)
            {
                return false;
            }

            resolvedUri = dsn.Substring(0, hostIndex)
                + settings_.TargetAddress?.ToString()
                + dsn.Substring(hostIndex + uri.Host.Length);
            return true;
        }

        /// <summary>
        /// Normalises to exactly one trailing dot: "mill.local" and "mill.local." both become
        /// "mill.local.".
        /// </summary>
        private static string ToAbsoluteName(DomainName name)
        {
            return name.ToString().TrimEnd('.') + ".";
        }
    }
}
