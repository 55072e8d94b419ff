// Stand-in for System.Reactive's WPF operator ObserveOnDispatcher (System.Reactive.Linq.DispatcherObservable),
// which only its Windows 10 build holds; the served build for net10.0-windows has none. The views of
// parts 008, 011 and 018 call it. Notifications go to the dispatcher of the thread that calls it.
using System;
using ReactiveUI.Wpf;

namespace System.Reactive.Linq
{
    public static class DispatcherObservable
    {
        public static IObservable<TSource> ObserveOnDispatcher<TSource>(this IObservable<TSource> source)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }

            return source.ObserveOn(DispatcherScheduler.Current);
        }
    }
}
