/*
 * Carries one controller log entry to event handlers: its origin, process id, level, tag and text,
 * all set by the constructor and read-only afterwards.
 */
using System;

namespace Bellefen.Core
{
    /// <summary>
    /// One entry of the controller's log.
    /// </summary>
    public class RemoteLogEventArgs : EventArgs
    {
        public RemoteLogEventArgs(RemoteLogOrigin origin, int pid, RemoteLogLevel level, string tag, string text)
        {
            Origin = origin;
            Pid = pid;
            Level = level;
            Tag = tag;
            Text = text;
        }

        public RemoteLogOrigin Origin { get; }
        public int Pid { get; }
        public RemoteLogLevel Level { get; }
        public string Tag { get; }
        public string Text { get; }
    }
}
