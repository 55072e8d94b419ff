/*
 * Declares an asynchronous, cancellable DNS query sent from a chosen local address that yields a
 * list of Makaretu.Dns messages.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Bellefen.Core
{
   internal interface IDnsSdQueryTransport
   {
      Task<IReadOnlyList<Message>> QueryAsync(IPAddress localAddress, DomainName name, DnsType type, CancellationToken cancellationToken);
   }
}
