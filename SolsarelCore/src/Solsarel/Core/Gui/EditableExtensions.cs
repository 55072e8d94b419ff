using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Reactive;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Watches a value of a view model (usually an editor's committed input) and hands each
    /// change to the editor that rebuilds its model. The value the property holds when the watch
    /// starts is not handed on: only changes are.
    /// </summary>
    public static class EditableExtensions
    {
        /// <summary>
        /// Changes arrive on the dispatcher; with delayInMs above zero only the last of a burst of
        /// changes within that time arrives.
        /// </summary>
        public static IDisposable WatchVmValue<TVm, TValue>(this TVm vm, ISchedulerProvider schedulerProvider,
                                                             Expression<Func<TVm, TValue>> vmObsExpression, Action<TValue> setModelValue,
                                                             CompositeDisposable disposables, double delayInMs = 0)
        {
            if (schedulerProvider == null) { throw new ArgumentNullException(nameof(schedulerProvider)); }
            if (setModelValue == null) { throw new ArgumentNullException(nameof(setModelValue)); }

            var changes = vm.WhenAnyValue(vmObsExpression).Skip(1);
            if (delayInMs > 0)
            {
                changes = changes.Throttle(TimeSpan.FromMilliseconds(delayInMs), schedulerProvider.Default);
            }

            var subscription = changes.ObserveOn(schedulerProvider.Dispatcher).Subscribe(setModelValue);
            disposables?.Add(subscription);
            return subscription;
        }

        /// <summary>
        /// Changes are handed on at once, on the thread that made them.
        /// </summary>
        public static IDisposable WatchCommittedVmValue<TVm, TValue>(this TVm vm, Expression<Func<TVm, TValue>> vmObsExpression,
                                                                      Action<TValue> setModelValue, CompositeDisposable disposables)
        {
            if (setModelValue == null) { throw new ArgumentNullException(nameof(setModelValue)); }

            var subscription = vm.WhenAnyValue(vmObsExpression).Skip(1).Subscribe(setModelValue);
            disposables?.Add(subscription);
            return subscription;
        }
    }
}
