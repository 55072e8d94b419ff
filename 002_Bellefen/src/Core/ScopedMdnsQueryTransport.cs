/*
 * Sends one mDNS question from a given local IPv4 address and gathers the replies that come from
 * the configured target host. QueryAsync runs QueryOnceAsync up to Retries + 1 times and stops at
 * the first attempt that yields any matching reply. Each attempt opens its own UDP socket bound to
 * that address, multicasts the question on the link, and listens until the timeout. Every packet
 * from the target passes a header-count check and a parse that keeps only responses answering the
 * question.
 */
namespace Bellefen.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using Makaretu.Dns;

    internal sealed class ScopedMdnsQueryTransport : IDnsSdQueryTransport
    {
        private static readonly IPAddress MulticastAddress = IPAddress.Parse("224.0.0.251");
        /// <summary>
        /// Limit applied separately to the question count and to the summed answer, authority and
        /// additional counts in a reply header, checked before parsing.
        /// </summary>
        private const int MaxRecordCount = 256;

        private readonly ServiceDiscoverySettings settings_;

        public ScopedMdnsQueryTransport(ServiceDiscoverySettings settings)
        {
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public async Task<IReadOnlyList<Message>> QueryAsync(IPAddress localAddress, DomainName name, DnsType type, CancellationToken cancellationToken)
        {
            if (localAddress == null)
            {
                throw new ArgumentNullException(nameof(localAddress));
            }

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // With Retries at 1 this makes two attempts. An attempt that comes back empty or ends
            // in a socket or disposal error moves on to the next one.
            for (int attempt = 0; attempt <= settings_.Retries; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    IReadOnlyList<Message> messages = await QueryOnceAsync(localAddress, name, type, cancellationToken).ConfigureAwait(false);
                    if (messages.Count > 0)
                    {
                        return messages;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }

            // Returned empty when every attempt fails, which the resolver treats as no records.
            return Array.Empty<Message>();
        }

        private async Task<IReadOnlyList<Message>> QueryOnceAsync(IPAddress localAddress, DomainName name, DnsType type, CancellationToken cancellationToken)
        {
            // TryParseResponse drops any reply whose id is not 0, so the query uses id 0.
            Message request = new Message
            {
                Id = 0,
            };
            request.Questions.Add(new Question
            {
                Name = name,
                Type = type,
                Class = DnsClass.IN,
            });

            List<Message> responses = new List<Message>();
            using (UdpClient client = new UdpClient(AddressFamily.InterNetwork))
            {
                client.ExclusiveAddressUse = false;
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                client.Client.Bind(new IPEndPoint(localAddress, settings_.DnsPort));
                // Joining the group and setting the multicast interface to the local address keeps
                // both sending and receiving on that one interface.
                client.JoinMulticastGroup(MulticastAddress, localAddress);
                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localAddress.GetAddressBytes());
                client.MulticastLoopback = false;
                // A TTL of 1 keeps the multicast question on the local link.
                client.Ttl = 1;

                byte[] buffer = request.ToByteArray();
                await client.SendAsync(buffer, buffer.Length, new IPEndPoint(MulticastAddress, settings_.DnsPort)).ConfigureAwait(false);

                // The deadline is fixed once, so each attempt listens for QueryTimeout in total
                // however many packets arrive.
                DateTime deadline = DateTime.UtcNow + settings_.QueryTimeout;
                while (true)
                {
                    TimeSpan remaining = deadline - DateTime.UtcNow;
                    if (remaining <= TimeSpan.Zero)
                    {
                        break;
                    }

                    Task<UdpReceiveResult> receiveTask = client.ReceiveAsync();
                    Task delayTask = Task.Delay(remaining, cancellationToken);
                    // Each pass races one receive against the remaining time. The loop keeps
                    // collecting until the deadline, so several reply packets can be gathered.
                    Task completed = await Task.WhenAny(receiveTask, delayTask).ConfigureAwait(false);
                    if (completed != receiveTask)
                    {
                        // Closing the socket ends the pending receive, and awaiting it absorbs the
                        // resulting exception. Cancellation then throws, while a plain timeout
                        // ends the attempt with whatever was collected.
                        client.Close();
                        try
                        {
                            await receiveTask.ConfigureAwait(false);
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (SocketException)
                        {
                        }

                        cancellationToken.ThrowIfCancellationRequested();
                        break;
                    }

                    UdpReceiveResult received = await receiveTask.ConfigureAwait(false);

                    // Packets from any address or port other than the target at the DNS port are
                    // ignored.
                    if (!received.RemoteEndPoint.Address.Equals(settings_.TargetAddress)
                        || received.RemoteEndPoint.Port != settings_.DnsPort)
                    {
                        continue;
                    }

                    Message? response = TryParseResponse(received.Buffer, name, type);
                    if (response != null)
                    {
                        responses.Add(response);
                    }
                }
            }

            return responses;
        }

        private static Message? TryParseResponse(byte[] buffer, DomainName name, DnsType type)
        {
            if (!HasSafeRecordCounts(buffer))
            {
                return null;
            }

            try
            {
                Message response = (Message)new Message().Read(buffer);
                // Queries, non-zero ids, error statuses and truncated replies are rejected.
                if (!response.IsResponse || response.Id != 0 || response.Status != MessageStatus.NoError || response.TC)
                {
                    return null;
                }

                // A reply counts only if some record in any section has the asked name and type.
                bool matchesQuestion = response.Answers
                    .Concat(response.AuthorityRecords)
                    .Concat(response.AdditionalRecords)
                    .Any(record => record.Name == name && record.Type == type);
                return matchesQuestion ? response : null;
            }
            catch (System.IO.IOException)
            {
                // A packet that fails to parse is treated as no reply.
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static bool HasSafeRecordCounts(byte[] buffer)
        {
            // Buffers shorter than the 12-byte DNS header or longer than 9000 bytes are refused.
            if (buffer == null || buffer.Length < 12 || buffer.Length > 9000)
            {
                return false;
            }

            // The header counts sit at offsets 4, 6, 8 and 10: questions, answers, authority and
            // additional records.
            int questionCount = ReadUInt16(buffer, 4);
            int answerCount = ReadUInt16(buffer, 6);
            int authorityCount = ReadUInt16(buffer, 8);
            int additionalCount = ReadUInt16(buffer, 10);

            return questionCount <= MaxRecordCount
                && answerCount + authorityCount + additionalCount <= MaxRecordCount;
        }

        private static int ReadUInt16(byte[] buffer, int offset)
        {
            // Big-endian read: bytes 0x01, 0x02 give 258.
            return (buffer[offset] << 8) | buffer[offset + 1];
        }
    }
}
