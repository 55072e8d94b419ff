/*
 * Holds the observable state of one piece of background work: a fixed name and cancel flag, plus a
 * progress value and a last message that change only through Report, so bound views get change
 * notifications. The work receives this object as its IProgress and watches CancellationToken.
 * Cancel triggers that token only when CanCancel was set at construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;

namespace Solsarel.Core.Tasks
{
    /// <summary>
    /// Work running in the background under a name, with its progress (0..100) and, when it
    /// can be cancelled, a cancellation.
    /// </summary>
    public class BackgroundTask : ReactiveObject, IProgress<BackgroundTaskProgress>
    {
        /// <summary>
        /// This task owns the source for its whole life; Cancel triggers it and the work sees it
        /// through CancellationToken.
        /// </summary>
        private readonly CancellationTokenSource cancellation_ = new CancellationTokenSource();
        private int progress_;
        private string message_;

        public BackgroundTask(string taskName, bool canCancel)
        {
            TaskName = taskName;
            CanCancel = canCancel;
        }

        public string TaskName { get; }

        public bool CanCancel { get; }

        public int Progress
        {
            get => progress_;
            private set => this.RaiseAndSetIfChanged(ref progress_, value);
        }

        public string Message
        {
            get => message_;
            private set => this.RaiseAndSetIfChanged(ref message_, value);
        }

        public CancellationToken CancellationToken => cancellation_.Token;

        public bool IsCancellationRequested => cancellation_.IsCancellationRequested;

        /// <summary>Completes when the work has ended (also when it failed or was cancelled).</summary>
        public Task Completion { get; internal set; } = Task.CompletedTask;

        public void Cancel()
        {
            // Without CanCancel the call does nothing, so the token is never triggered from here.
            if (CanCancel)
            {
                cancellation_.Cancel();
            }
        }

        public void Report(BackgroundTaskProgress value)
        {
            if (value == null)
            {
                return;
            }

            // Clamped so that out-of-range reports still show sensibly: 150 becomes 100 and -5
            // becomes 0.
            Progress = Math.Max(0, Math.Min(100, value.TotalProgress));
            // A null message keeps the previous one, so a report may update the percentage alone.
            if (value.Message != null)
            {
                Message = value.Message;
            }
        }
    }
}
