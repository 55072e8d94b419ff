/*
 * Holds the observable state of one named task: its name, a status text, a step count with the
 * steps done, and running and failed flags. Each setter raises a change notification so views can
 * follow the task.
 */
using ReactiveUI;

namespace Solsarel.Core.Tasks
{
    /// <summary>The state of one named task of a <see cref="MultipleTaskHandler"/>.</summary>
    public class NamedTaskState : ReactiveObject
    {
        private string status_;
        private int stepsDone_;
        private int stepCount_;
        /// <summary>
        /// Starts as running, so a task that is only added by name counts as running until a report
        /// ends it.
        /// </summary>
        private bool isRunning_ = true;
        private bool failed_;

        public NamedTaskState(string taskName)
        {
            TaskName = taskName;
        }

        public string TaskName { get; }

        public string Status
        {
            get => status_;
            set => this.RaiseAndSetIfChanged(ref status_, value);
        }

        public int StepCount
        {
            get => stepCount_;
            set => this.RaiseAndSetIfChanged(ref stepCount_, value);
        }

        public int StepsDone
        {
            get => stepsDone_;
            set => this.RaiseAndSetIfChanged(ref stepsDone_, value);
        }

        public bool IsRunning
        {
            get => isRunning_;
            set => this.RaiseAndSetIfChanged(ref isRunning_, value);
        }

        public bool Failed
        {
            get => failed_;
            set => this.RaiseAndSetIfChanged(ref failed_, value);
        }
    }
}
