/*
 * A service that raises an event carrying remote log entries.
 */
using System;
using Bellefen.Core;

namespace Bellefen.Service
{
   public interface IRemoteLogService : IService
   {
      event EventHandler<RemoteLogEventArgs> LogEntryReceived;
   }
}
