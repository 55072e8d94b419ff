// Stand-in for the ReactiveUI.WPF package: the scheduler on a WPF Dispatcher that it makes
// RxApp.MainThreadScheduler (the served System.Reactive build for this target has none).
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading;
using System.Windows.Threading;

namespace ReactiveUI.Wpf
{
    internal sealed class DispatcherScheduler : LocalScheduler
    {
        private readonly Dispatcher dispatcher_;

        private DispatcherScheduler(Dispatcher dispatcher)
        {
            dispatcher_ = dispatcher;
        }

        /// <summary>
        /// The scheduler of the calling thread's dispatcher; throws when the thread has none, so
        /// WaitForDispatcherScheduler tries again later.
        /// </summary>
        public static DispatcherScheduler Current
        {
            get
            {
                var dispatcher = Dispatcher.FromThread(Thread.CurrentThread)
                                 ?? throw new InvalidOperationException("The current thread has no WPF dispatcher.");
                return new DispatcherScheduler(dispatcher);
            }
        }

        public override IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            var result = new SingleAssignmentDisposable();
            dispatcher_.BeginInvoke(new Action(() =>
            {
                if (!result.IsDisposed)
                {
                    result.Disposable = action(this, state);
                }
            }));
            return result;
        }

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var delay = Scheduler.Normalize(dueTime);
            if (delay == TimeSpan.Zero)
            {
                return Schedule(state, action);
            }

            var result = new MultipleAssignmentDisposable();
            dispatcher_.BeginInvoke(new Action(() =>
            {
                if (result.IsDisposed)
                {
                    return;
                }

                // This timer ticks at Background priority, while System.Reactive's
                // DispatcherScheduler uses its own priority, Normal by default, so here pending
                // Normal dispatcher work runs before the delayed action.
                var timer = new DispatcherTimer(DispatcherPriority.Background, dispatcher_) { Interval = delay };
                timer.Tick += (_, _) =>
                {
                    timer.Stop();
                    result.Disposable = action(this, state);
                };
                result.Disposable = Disposable.Create(timer.Stop);
                timer.Start();
            }));
            return result;
        }
    }
}
