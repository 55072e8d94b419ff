namespace Solsarel.Core.Tasks
{
    /// <summary>
    /// Reports a named startup task to a <see cref="MultipleTaskHandler"/>. With a status text
    /// the task is running with that status; without one, or with a progress of -1, it has
    /// ended: <see cref="Completed"/> true means it succeeded, false that it failed (the
    /// status then tells why). The step count form registers how many steps the task has.
    /// </summary>
    public class TaskCommand
    {
        public const int Finished = -1;

        public TaskCommand(object source, string taskName, string status = null, int progress = 0, bool completed = true)
        {
            Source = source;
            TaskName = taskName;
            Status = status;
            Progress = progress;
            Completed = completed;
        }

        public TaskCommand(object source, string taskName, int stepCount)
        {
            Source = source;
            TaskName = taskName;
            StepCount = stepCount;
            Progress = 0;
            Completed = true;
        }

        public object Source { get; }

        public string TaskName { get; }

        public string Status { get; }

        public int Progress { get; }

        public int StepCount { get; }

        /// <summary>For an ending report: whether the task succeeded.</summary>
        public bool Completed { get; }

        /// <summary>True when this report ends the task.</summary>
        public bool Ends => Progress == Finished || (Status == null && StepCount == 0);
    }
}
