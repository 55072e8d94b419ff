// Stand-in for the Machinekit controller host: its DNS-SD announcement of the Bellefen services,
// answered on the loopback interface only. Queries reach it on the mDNS group joined on 127.0.0.1,
// answers go back by unicast from 127.0.0.1 to the asking socket, so nothing leaves this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Solsarel.Stubs.Controller
{
    internal sealed class DnsSdResponder : IDisposable
    {
        private static readonly IPAddress MulticastAddress = IPAddress.Parse("224.0.0.251");
        private static readonly DomainName ServiceName = new DomainName("_machinekit._tcp.local");

        private readonly Socket receiver_;
        private readonly Socket sender_;
        private readonly CancellationTokenSource stop_ = new CancellationTokenSource();
        private readonly List<ResourceRecord> ptrs_ = new List<ResourceRecord>();
        private readonly List<ResourceRecord> details_ = new List<ResourceRecord>();
        private readonly DomainName hostname_;

        public int Port { get; }

        /// <summary>
        /// services: type and port of each channel, announced as "shim-type" instances.
        /// </summary>
        public DnsSdResponder(int port, string hostname, string uuid, IEnumerable<KeyValuePair<string, int>> services)
        {
            // The sender holds 127.0.0.1:port, the address and port the client accepts answers from.
            // It is connected elsewhere so that it never takes the unicast answers meant for the
            // client's socket, bound to the same address and port.
            // A free port (0) is taken before ReuseAddress is set: the system hands a reusing
            // socket a port that other reusing sockets (another stand-in's) already hold.
            sender_ = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            if (port != 0)
                sender_.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sender_.Bind(new IPEndPoint(IPAddress.Loopback, port));
            sender_.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Port = ((IPEndPoint)sender_.LocalEndPoint).Port;
            if (!OperatingSystem.IsWindows())
                sender_.Connect(new IPEndPoint(IPAddress.Loopback, 9));

            receiver_ = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            receiver_.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Bound to the group address, it gets the queries and no unicast (Linux); Windows
            // cannot bind a group address and takes the wildcard.
            try
            {
                receiver_.Bind(new IPEndPoint(MulticastAddress, Port));
            }
            catch (SocketException)
            {
                receiver_.Bind(new IPEndPoint(IPAddress.Any, Port));
            }
            receiver_.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                new MulticastOption(MulticastAddress, IPAddress.Loopback));

            hostname_ = new DomainName(hostname.TrimEnd('.'));
            foreach (var service in services)
            {
                var instance = new DomainName("shim-" + service.Key + "." + ServiceName);
                ptrs_.Add(new PTRRecord { Name = ServiceName, DomainName = instance });
                details_.Add(new SRVRecord { Name = instance, Target = hostname_, Port = (ushort)service.Value });
                details_.Add(new TXTRecord
                {
                    Name = instance,
                    Strings = new List<string>
                    {
                        $"dsn=tcp://{hostname.TrimEnd('.')}:{service.Value}",
                        "uuid=" + uuid,
                        "instance=" + uuid + "-" + service.Key,
                        "service=" + service.Key,
                    },
                });
            }
            details_.Add(new ARecord { Name = hostname_, Address = IPAddress.Loopback });
        }

        public void Start()
        {
            Task.Run(ReceiveLoop);
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[9000];
            while (!stop_.IsCancellationRequested)
            {
                SocketReceiveFromResult received;
                try
                {
                    received = await receiver_.ReceiveFromAsync(buffer, SocketFlags.None,
                        new IPEndPoint(IPAddress.Any, 0), stop_.Token).ConfigureAwait(false);
                }
                catch (Exception) when (stop_.IsCancellationRequested)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                var from = (IPEndPoint)received.RemoteEndPoint;
                // Only this machine's own queries are answered.
                if (!IPAddress.IsLoopback(from.Address))
                    continue;

                var answer = Answer(buffer.AsSpan(0, received.ReceivedBytes).ToArray());
                if (answer == null)
                    continue;
                try
                {
                    sender_.SendTo(answer.ToByteArray(), from);
                }
                catch (SocketException)
                {
                }
            }
        }

        private Message Answer(byte[] packet)
        {
            Message query;
            try
            {
                query = (Message)new Message().Read(packet);
            }
            catch (Exception)
            {
                return null;
            }
            if (!query.IsQuery)
                return null;

            var answer = new Message { Id = query.Id, QR = true, AA = true };
            foreach (var question in query.Questions)
            {
                if (question.Name == ServiceName && (question.Type == DnsType.PTR || question.Type == DnsType.ANY))
                {
                    answer.Answers.AddRange(ptrs_);
                    answer.AdditionalRecords.AddRange(details_);
                }
                else
                {
                    var records = details_.Where(r => r.Name == question.Name
                        && (question.Type == DnsType.ANY || r.Type == question.Type)).ToList();
                    if (records.Count > 0)
                    {
                        answer.Answers.AddRange(records);
                        answer.AdditionalRecords.AddRange(details_.Except(records));
                    }
                }
            }
            return answer.Answers.Count > 0 ? answer : null;
        }

        public void Dispose()
        {
            stop_.Cancel();
            receiver_.Dispose();
            sender_.Dispose();
        }
    }
}
