using System.Reactive.Concurrency;

namespace Solsarel.Core.Reactive
{
    /// <summary>
    /// The schedulers the view models and controllers observe on: the UI dispatcher, the current
    /// thread at once, and the background pool.
    /// </summary>
    public interface ISchedulerProvider
    {
        IScheduler Dispatcher { get; }
        IScheduler Immediate { get; }
        IScheduler Default { get; }
    }
}
