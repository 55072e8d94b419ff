/*
 * Tests DirectedDnsSdResolver against a scripted transport instead of the network. The transport
 * answers PTR, SRV and any other query type (TXT here) with records for a single status service,
 * and it records the types it was asked for. The test checks the one resolved service and that the
 * queries went PTR, SRV, TXT in that order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Bellefen.Core;
using Makaretu.Dns;
using Xunit;

namespace Solsarel.Tests.Bellefen
{
    public class DirectedDnsSdResolverTests
    {
        /// <summary>
        /// Answers each query with the records of that type for one status service.
        /// </summary>
        private sealed class AnsweringTransport : IDnsSdQueryTransport
        {
            public List<DnsType> Queries { get; } = new List<DnsType>();

            public Task<IReadOnlyList<Message>> QueryAsync(IPAddress localAddress, DomainName name, DnsType type, CancellationToken cancellationToken)
            {
                // The recorded order is what the test's last assertion compares.
                Queries.Add(type);
                var instance = new DomainName("status-ctl._machinekit._tcp.local");
                var answer = new Message();
                if (type == DnsType.PTR)
                    answer.Answers.Add(new PTRRecord { Name = new DomainName("_machinekit._tcp.local"), DomainName = instance });
                else if (type == DnsType.SRV)
                {
                    answer.Answers.Add(new SRVRecord { Name = instance, Target = new DomainName("ctl.local"), Port = 5500 });
                    answer.AdditionalRecords.Add(new ARecord { Name = new DomainName("ctl.local"), Address = IPAddress.Loopback });
                }
                else
                {
                    var txt = new TXTRecord { Name = instance };
                    // These key=value strings supply the expected results: service=status gives
                    // Type "status" and uuid=host-1 gives HostUuid "host-1".
                    txt.Strings.AddRange(new[] { "dsn=tcp://ctl.local:5500", "uuid=host-1", "instance=inst-1", "service=status" });
                    answer.Answers.Add(txt);
                }
                // Each query gets exactly one message in reply.
                return Task.FromResult<IReadOnlyList<Message>>(new[] { answer });
            }
        }

        [Fact]
        public async Task ResolvesServiceFromTheAnswers()
        {
            var settings = new ServiceDiscoverySettings(IPAddress.Parse("127.0.0.0"), IPAddress.Parse("255.255.255.0"), IPAddress.Loopback);
            var transport = new AnsweringTransport();

            var services = await new DirectedDnsSdResolver(settings, transport).ResolveAsync(IPAddress.Loopback);

            var status = Assert.Single(services);
            // Type, HostUuid and ResolvedUri are compared together as one tuple.
            Assert.Equal(("status", "host-1", "tcp://127.0.0.1:5500"), (status.Type, status.HostUuid, status.ResolvedUri));
            Assert.Equal(new[] { DnsType.PTR, DnsType.SRV, DnsType.TXT }, transport.Queries);
        }
    }
}
