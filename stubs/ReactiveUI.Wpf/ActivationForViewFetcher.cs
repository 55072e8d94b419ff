// Stand-in for the ReactiveUI.WPF package: WPF activation for WhenActivated. A FrameworkElement is
// active from Loaded to Unloaded and while it is hit-test visible; a Window also ends on Closed.
using System;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI
{
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) =>
            typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (view is not FrameworkElement element)
            {
                return Observable.Empty<bool>();
            }

            var loaded = Observable.FromEvent<RoutedEventHandler, bool>(
                handler => (_, _) => handler(true),
                h => element.Loaded += h,
                h => element.Loaded -= h);

            var unloaded = Observable.FromEvent<RoutedEventHandler, bool>(
                handler => (_, _) => handler(false),
                h => element.Unloaded += h,
                h => element.Unloaded -= h);

            var hitTestVisible = Observable.FromEvent<DependencyPropertyChangedEventHandler, bool>(
                handler => (_, e) => handler((bool)e.NewValue),
                h => element.IsHitTestVisibleChanged += h,
                h => element.IsHitTestVisibleChanged -= h);

            var closed = element is Window window
                ? Observable.FromEvent<EventHandler, bool>(
                    handler => (_, _) => handler(false),
                    h => window.Closed += h,
                    h => window.Closed -= h)
                : Observable.Empty<bool>();

            return loaded
                .Merge(unloaded)
                .Merge(hitTestVisible)
                .Merge(closed)
                .DistinctUntilChanged();
        }
    }
}
