using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using Solsarel.Core.Command;

namespace Solsarel.Core.Tasks
{
    /// <summary>
    /// Follows the named tasks of a sequence such as the application start: each
    /// <see cref="TaskCommand"/> starts, updates or ends its task, each
    /// <see cref="TaskCommandProgress"/> moves a task one step with a new status, and
    /// <see cref="AddTask"/> follows a running Task. <see cref="CurrentStatus"/> is the last
    /// status reported.
    /// </summary>
    public class MultipleTaskHandler : ReactiveObject, ICommandHandler<TaskCommand>, ICommandHandler<TaskCommandProgress>
    {
        private readonly SourceList<NamedTaskState> tasks_ = new SourceList<NamedTaskState>();
        private readonly object sync_ = new object();
        private string currentStatus_;
        private bool hasFailed_;

        public MultipleTaskHandler()
        {
            Tasks = tasks_.AsObservableList();
        }

        public IObservableList<NamedTaskState> Tasks { get; }

        public string CurrentStatus
        {
            get => currentStatus_;
            private set => this.RaiseAndSetIfChanged(ref currentStatus_, value);
        }

        /// <summary>True once any task ended as failed.</summary>
        public bool HasFailed
        {
            get => hasFailed_;
            private set => this.RaiseAndSetIfChanged(ref hasFailed_, value);
        }

        public bool Enabled => true;

        public IObservable<bool> EnabledObs => Observable.Return(true);

        public void Execute(TaskCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var state = GetOrAdd(command.TaskName);
            if (command.StepCount > 0)
            {
                state.StepCount = command.StepCount;
            }

            if (command.Ends)
            {
                state.IsRunning = false;
                state.Failed = !command.Completed;
                if (command.Status != null)
                {
                    state.Status = command.Status;
                    CurrentStatus = $"{command.TaskName}: {command.Status}";
                }

                if (state.Failed)
                {
                    HasFailed = true;
                }

                return;
            }

            state.IsRunning = true;
            if (command.Status != null)
            {
                state.Status = command.Status;
                CurrentStatus = $"{command.TaskName}: {command.Status}";
            }
        }

        public void Execute(TaskCommandProgress command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var state = GetOrAdd(command.TaskName);
            state.StepsDone++;
            state.Status = command.Status;
            CurrentStatus = $"{command.TaskName}: {command.Status}";
        }

        /// <summary>
        /// Follows the task under the name until it ends; a fault ends the named task as failed
        /// and is passed on to the caller.
        /// </summary>
        public async Task AddTask(Task task, string taskName)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            GetOrAdd(taskName).IsRunning = true;
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Execute(new TaskCommand(this, taskName, ex.GetBaseException().Message, TaskCommand.Finished, false));
                throw;
            }
        }

        private NamedTaskState GetOrAdd(string taskName)
        {
            lock (sync_)
            {
                var state = tasks_.Items.FirstOrDefault(t => t.TaskName == taskName);
                if (state == null)
                {
                    state = new NamedTaskState(taskName);
                    tasks_.Add(state);
                }

                return state;
            }
        }
    }
}
