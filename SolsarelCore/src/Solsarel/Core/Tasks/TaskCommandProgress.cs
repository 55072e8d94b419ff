namespace Solsarel.Core.Tasks
{
    /// <summary>A new status text (one step further) for a running task of a <see cref="MultipleTaskHandler"/>.</summary>
    public class TaskCommandProgress
    {
        public TaskCommandProgress(object source, string taskName, string status)
        {
            Source = source;
            TaskName = taskName;
            Status = status;
        }

        public object Source { get; }

        public string TaskName { get; }

        public string Status { get; }
    }
}
