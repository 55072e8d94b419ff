using System.Reactive.Concurrency;

using ReactiveUI;

using Solsarel.Core.Reactive;

namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// The schedulers of a running WPF application: the UI dispatcher (ReactiveUI's main thread
    /// scheduler, which ReactiveUI.WPF puts on the dispatcher), the current thread at once, and
    /// the task pool.
    /// </summary>
    public class WpfRuntimeSchedulers : ISchedulerProvider
    {
        public IScheduler Dispatcher => RxApp.MainThreadScheduler;

        public IScheduler Immediate => ImmediateScheduler.Instance;

        public IScheduler Default => RxApp.TaskpoolScheduler;
    }
}
