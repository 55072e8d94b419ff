/*
 * Lists the kinds of command diagnostic events, and a provider that raises them as events and
 * returns a CommandDiagnosticSnapshot on request.
 */
using System;

namespace Bellefen.Service
{
    public enum CommandDiagnosticEventKind
    {
        Queued,
        Transmitted,
        TransmitFailed,
        Executed,
        Completed,
        Error,
        TimedOut,
        Aborted,
        UnmatchedReply,
        UnexpectedReply,
        Satisfied,
        RetiredReply
    }

    public interface ICommandDiagnosticsProvider
    {
        event EventHandler<CommandDiagnosticEventArgs> CommandDiagnosticEvent;

        CommandDiagnosticSnapshot GetCommandDiagnosticSnapshot();
    }
}
