using System;
using Bellefen.Core;
using Bellefen.Service;
using DynamicData;
using Serilog;

namespace Solsarel.Mint
{
    /// <summary>
    /// Writes what the remote services do to the diagnostic log at Debug level: every command's
    /// progress on the command channel, and the HAL components as they are bound and lost.
    /// </summary>
    public static class RemoteServiceDebugLogging
    {
        private static readonly ILogger log_ = Log.ForContext(typeof(RemoteServiceDebugLogging));

        public static void AttachDebugLogging(this ICommandService command, string context)
        {
            if (command is ICommandDiagnosticsProvider diagnostics)
            {
                diagnostics.CommandDiagnosticEvent += (_, e) => log_.Debug("[{Context}] command {Diagnostic}", context, e);
            }
        }

        public static void AttachHalComponentDebugLogging(this HalRemoteService hal, string context)
        {
            hal?.Components.Connect().Subscribe(changes =>
            {
                foreach (var change in changes)
                {
                    log_.Debug("[{Context}] HAL component {Component} {Reason}", context, change.Key, change.Reason);
                }
            });
        }
    }
}
