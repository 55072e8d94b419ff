/*
 * A service that raises RemoteMessageReceived with remote message details as its event args.
 */
using System;
using Bellefen.Core;

namespace Bellefen.Service
{
   public interface IRemoteMessageService : IService
   {
      event EventHandler<RemoteMessageEventArgs> RemoteMessageReceived;
   }
}
