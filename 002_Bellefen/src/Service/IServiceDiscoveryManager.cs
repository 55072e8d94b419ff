/*
 * A disposable discovery manager with Start and Stop that publishes broadcast services as an
 * observable cache keyed by string.
 */
using System;
using DynamicData;
using Bellefen.Core;

namespace Bellefen.Service
{
   public interface IServiceDiscoveryManager : IDisposable
   {
      void Start();
      void Stop();
      IObservableCache<ServiceDescriptor, string> BroadcastServices { get; }
   }
}
