/*
 * Exposes the diagnostics of a provider's communication channels as a read-only list.
 */
using Bellefen.Service.Channels;

namespace Bellefen.Service
{
   public interface ICommunicationDiagnosticsProvider
   {
      System.Collections.Generic.IReadOnlyList<CommunicationChannelDiagnostics> CommunicationChannels { get; }
   }
}
