/*
 * Keeps a read-only collection of BackgroundTaskVm in step with an observable list of tasks. Each
 * added task gets a new view model, and removed tasks drop out; the collection itself is changed
 * only on the dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Tasks.Gui
{
    /// <summary>
    /// The running background tasks, one view model each, following the task list.
    /// </summary>
    public class BackgroundTasksVm : VmBase
    {
        private readonly ReadOnlyObservableCollection<BackgroundTaskVm> backgroundTasks_;

        public BackgroundTasksVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IObservableList<BackgroundTask> tasks)
            : base(schedulerProvider, translator)
        {
            if (tasks == null) { throw new ArgumentNullException(nameof(tasks)); }

            // Transform runs before ObserveOn, so view models are created on the thread that
            // changed the task list; only Bind's updates to the bound collection run on the
            // dispatcher.
            tasks.Connect()
                .Transform(task => new BackgroundTaskVm(schedulerProvider, translator, task))
                .ObserveOn(schedulerProvider.Dispatcher)
                .Bind(out backgroundTasks_)
                .Subscribe();
        }

        public ReadOnlyObservableCollection<BackgroundTaskVm> BackgroundTasks => backgroundTasks_;
    }
}
