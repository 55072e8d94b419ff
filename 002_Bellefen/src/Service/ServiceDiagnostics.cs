/*
 * Immutable records for command diagnostics: one describes a single command event with its timing,
 * ticket and type details and renders it as one log line, and the other holds a set of cumulative
 * counters plus the most recent event. Both only store the values passed to their constructors.
 * Nothing here computes, increments or checks the counts.
 */
using System;

namespace Bellefen.Service
{
    public sealed class CommandDiagnosticEventArgs : EventArgs
    {
        public CommandDiagnosticEventArgs(
            DateTime timestampUtc,
            CommandDiagnosticEventKind kind,
            int ticketId,
            string commandType,
            string replyType,
            long elapsedMs,
            long? executedElapsedMs,
            int timeoutMs,
            int activeCommandCount)
        {
            TimestampUtc = timestampUtc;
            Kind = kind;
            TicketId = ticketId;
            // Null command or reply types are stored as empty strings, so readers and ToString
            // never get null here.
            CommandType = commandType ?? string.Empty;
            ReplyType = replyType ?? string.Empty;
            ElapsedMs = elapsedMs;
            ExecutedElapsedMs = executedElapsedMs;
            TimeoutMs = timeoutMs;
            ActiveCommandCount = activeCommandCount;
        }

        public DateTime TimestampUtc { get; }
        public CommandDiagnosticEventKind Kind { get; }
        public int TicketId { get; }
        public string CommandType { get; }
        public string ReplyType { get; }
        public long ElapsedMs { get; }
        /// <summary>
        /// Null when no execution time was supplied. ToString then leaves out the executed segment
        /// entirely.
        /// </summary>
        public long? ExecutedElapsedMs { get; }
        public int TimeoutMs { get; }
        public int ActiveCommandCount { get; }

        /// <summary>
        /// Builds one line from all fields. The time shows only HH:mm:ss.fff, with no date or zone
        /// suffix. Kind appears as its enum name. The reply segment is dropped when ReplyType is
        /// blank or whitespace. Example: ticket 7, command Ping, no reply, elapsed 40, no executed
        /// value, timeout 5000, active 1 gives "hh:mm:ss.fff ticket=7 &lt;kind&gt; command=Ping
        /// elapsed=40ms timeout=5000ms active=1".
        /// </summary>
        public override string ToString()
        {
            var executed = ExecutedElapsedMs.HasValue
                ? string.Format(" executed={0}ms", ExecutedElapsedMs.Value)
                : string.Empty;
            var reply = string.IsNullOrWhiteSpace(ReplyType) ? string.Empty : " reply=" + ReplyType;
            return string.Format("{0:HH:mm:ss.fff} ticket={1} {2} command={3}{4} elapsed={5}ms{6} timeout={7}ms active={8}",
                TimestampUtc,
                TicketId,
                Kind,
                CommandType,
                reply,
                ElapsedMs,
                executed,
                TimeoutMs,
                ActiveCommandCount);
        }
    }

    /// <summary>
    /// A point-in-time set of counters, copied exactly as given. The constructor enforces no
    /// relation between the counts, such as completed being at most transmitted.
    /// </summary>
    public sealed class CommandDiagnosticSnapshot
    {
        public CommandDiagnosticSnapshot(
            long queued,
            long transmitted,
            long transmitFailed,
            long executed,
            long completed,
            long errors,
            long timedOut,
            long aborted,
            long unmatchedReplies,
            long unexpectedReplies,
            long satisfied,
            long retiredReplies,
            CommandDiagnosticEventArgs lastEvent)
        {
            Queued = queued;
            Transmitted = transmitted;
            TransmitFailed = transmitFailed;
            Executed = executed;
            Completed = completed;
            Errors = errors;
            TimedOut = timedOut;
            Aborted = aborted;
            UnmatchedReplies = unmatchedReplies;
            UnexpectedReplies = unexpectedReplies;
            Satisfied = satisfied;
            RetiredReplies = retiredReplies;
            LastEvent = lastEvent;
        }

        public long Queued { get; }
        public long Transmitted { get; }
        public long TransmitFailed { get; }
        public long Executed { get; }
        public long Completed { get; }
        public long Errors { get; }
        public long TimedOut { get; }
        public long Aborted { get; }
        public long UnmatchedReplies { get; }
        public long UnexpectedReplies { get; }
        public long Satisfied { get; }
        public long RetiredReplies { get; }
        /// <summary>
        /// Stored without a null check, so readers should allow for a missing last event.
        /// </summary>
        public CommandDiagnosticEventArgs LastEvent { get; }
    }
}
