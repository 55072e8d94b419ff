using System;
using System.Threading;

namespace Solsarel.Core
{
    /// <summary>
    /// Tries to take the monitor of an object without waiting; <see cref="HasLock"/> tells
    /// whether it was taken (it is not when this thread or another already holds it, which lets
    /// a re-entrant call be skipped). Disposing releases it.
    /// </summary>
    public sealed class DisposableLock : IDisposable
    {
        [ThreadStatic]
        private static System.Collections.Generic.HashSet<object> held_;

        private readonly object lockObject_;

        public DisposableLock(object lockObject)
        {
            lockObject_ = lockObject ?? throw new ArgumentNullException(nameof(lockObject));
            held_ ??= new System.Collections.Generic.HashSet<object>(System.Collections.Generic.ReferenceEqualityComparer.Instance);
            if (!held_.Contains(lockObject_) && Monitor.TryEnter(lockObject_))
            {
                held_.Add(lockObject_);
                HasLock = true;
            }
        }

        public bool HasLock { get; private set; }

        public void Dispose()
        {
            if (HasLock)
            {
                HasLock = false;
                held_.Remove(lockObject_);
                Monitor.Exit(lockObject_);
            }
        }
    }
}
