/*
 * Publishes remote HAL components as an observable DynamicData cache keyed by string.
 */
using DynamicData;
using Bellefen.Core;

namespace Bellefen.Service
{
   public interface IHalRemoteService : IService
   {
      IObservableCache<HalComponent, string> Components { get; }
   }
}
