/*
 * Hands each command to a changing set of handlers and combines their enabled states into one. One
 * lock guards the handler list. Every add or remove pushes a copy of the list into a subject.
 * EnabledObs switches to a new combination of the handlers in each copy, so it follows both list
 * changes and each handler's own changes. Execute copies the list under the lock and calls the
 * handlers outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Solsarel.Core.Reactive;

namespace Solsarel.Core.Command
{
    /// <summary>
    /// Hands each command to every added handler that is enabled, in the order they were added.
    /// It is enabled while any of its handlers is.
    /// </summary>
    public class CompositeCommandHandler<T> : ICommandHandler<T>
    {
        private readonly List<ICommandHandler<T>> handlers_ = new List<ICommandHandler<T>>();
        private readonly BehaviorSubject<IReadOnlyList<ICommandHandler<T>>> handlersObs_;
        private readonly object sync_ = new object();

        public CompositeCommandHandler(ISchedulerProvider schedulerProvider)
        {
            SchedulerProvider = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            // Starts with an empty list, so EnabledObs has a value to work from before any handler
            // is added.
            handlersObs_ = new BehaviorSubject<IReadOnlyList<ICommandHandler<T>>>(new ICommandHandler<T>[0]);
            // An empty list yields false. Otherwise each handler's stream starts with its current
            // Enabled, so CombineLatest emits at once, and the result is true while any value is
            // true. Switch drops the previous combination when a new list arrives, and
            // DistinctUntilChanged suppresses repeats.
            EnabledObs = handlersObs_
                .Select(list => list.Count == 0
                    ? Observable.Return(false)
                    : list.Select(h => h.EnabledObs.StartWith(h.Enabled)).CombineLatest(values => values.Any(v => v)))
                .Switch()
                .DistinctUntilChanged();
        }

        protected ISchedulerProvider SchedulerProvider { get; }

        public bool Enabled
        {
            get
            {
                lock (sync_)
                {
                    return handlers_.Any(h => h.Enabled);
                }
            }
        }

        public IObservable<bool> EnabledObs { get; }

        public void AddHandler(ICommandHandler<T> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            lock (sync_)
            {
                if (!handlers_.Contains(handler))
                {
                    handlers_.Add(handler);
                }

                // Published even when the handler was already present; DistinctUntilChanged keeps
                // EnabledObs from repeating the unchanged state.
                handlersObs_.OnNext(handlers_.ToList());
            }
        }

        public bool RemoveHandler(ICommandHandler<T> handler)
        {
            lock (sync_)
            {
                bool removed = handlers_.Remove(handler);
                handlersObs_.OnNext(handlers_.ToList());
                return removed;
            }
        }

        public void Execute(T command)
        {
            List<ICommandHandler<T>> handlers;
            lock (sync_)
            {
                // Handlers run on this copy outside the lock, so a handler may add or remove
                // handlers without disturbing the loop. Because Where is lazy, each Enabled is
                // read just before that handler's turn, after earlier handlers have run.
                handlers = handlers_.ToList();
            }

            foreach (var handler in handlers.Where(h => h.Enabled))
            {
                handler.Execute(command);
            }
        }
    }
}
