namespace Solsarel.Core.Tasks
{
    /// <summary>Progress of a background task: a percentage (0..100) and an optional message.</summary>
    public class BackgroundTaskProgress
    {
        public int TotalProgress { get; set; }

        public string Message { get; set; }
    }
}
