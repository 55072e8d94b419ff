using System;
using System.Collections.Generic;
using Serilog;

namespace Solsarel.Core
{
    /// <summary>
    /// Stops a feedback loop between two parts that update each other: <see cref="Allow"/>
    /// answers false once more than <c>maximumCount</c> calls came within the last
    /// <c>windowMilliseconds</c>, and true again when the window has room.
    /// </summary>
    public class FeedbackLoopGuard
    {
        private static readonly ILogger log_ = Log.ForContext<FeedbackLoopGuard>();

        private readonly Queue<DateTime> calls_ = new Queue<DateTime>();
        private readonly object sync_ = new object();
        private readonly Func<DateTime> clock_;
        private bool tripped_;

        public FeedbackLoopGuard(string name, int maximumCount, int windowMilliseconds)
            : this(name, maximumCount, windowMilliseconds, () => DateTime.UtcNow)
        {
        }

        public FeedbackLoopGuard(string name, int maximumCount, int windowMilliseconds, Func<DateTime> clock)
        {
            Name = name;
            MaximumCount = maximumCount;
            Window = TimeSpan.FromMilliseconds(windowMilliseconds);
            clock_ = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        public string Name { get; }

        public int MaximumCount { get; }

        public TimeSpan Window { get; }

        /// <summary>Counts this call and tells whether it may go on.</summary>
        public bool Allow()
        {
            lock (sync_)
            {
                var now = clock_();
                while (calls_.Count > 0 && now - calls_.Peek() > Window)
                {
                    calls_.Dequeue();
                }

                if (calls_.Count >= MaximumCount)
                {
                    if (!tripped_)
                    {
                        tripped_ = true;
                        log_.Warning("Feedback loop suspected in {Guard}: more than {Count} updates within {WindowMs} ms, further updates dropped", Name, MaximumCount, Window.TotalMilliseconds);
                    }

                    return false;
                }

                tripped_ = false;
                calls_.Enqueue(now);
                return true;
            }
        }
    }
}
