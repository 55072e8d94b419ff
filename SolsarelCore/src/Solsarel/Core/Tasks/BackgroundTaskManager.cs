using System;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;

namespace Solsarel.Core.Tasks
{
    /// <summary>
    /// Runs work in the background and lists the tasks running; a task leaves the list when
    /// its work ends, however it ends.
    /// </summary>
    public class BackgroundTaskManager
    {
        private readonly SourceList<BackgroundTask> activeTasks_ = new SourceList<BackgroundTask>();

        public BackgroundTaskManager()
        {
            ActiveTasks = activeTasks_.AsObservableList();
        }

        public IObservableList<BackgroundTask> ActiveTasks { get; }

        /// <summary>
        /// Starts the work on the thread pool with the task's cancellation token and progress;
        /// the returned task completes with the work's result (or its exception).
        /// </summary>
        public Task<T> Run<T>(string taskName, Func<CancellationToken, IProgress<BackgroundTaskProgress>, T> work, bool canCancel = true)
        {
            if (work == null)
            {
                throw new ArgumentNullException(nameof(work));
            }

            var task = new BackgroundTask(taskName, canCancel);
            activeTasks_.Add(task);
            var running = Task.Run(() => work(task.CancellationToken, task), task.CancellationToken);
            task.Completion = running.ContinueWith(_ => activeTasks_.Remove(task), TaskScheduler.Default);
            return running;
        }

        public Task Run(string taskName, Action<CancellationToken, IProgress<BackgroundTaskProgress>> work, bool canCancel = true)
        {
            if (work == null)
            {
                throw new ArgumentNullException(nameof(work));
            }

            return Run<bool>(taskName, (token, progress) =>
            {
                work(token, progress);
                return true;
            }, canCancel);
        }
    }
}
