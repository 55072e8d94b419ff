/*
 * Configures the process-wide Serilog logger to write daily rolling files in a per-user
 * diagnostics folder. Every event is tagged with the application name, a per-process session id
 * and the thread id. Loggers captured with Log.ForContext before Configure derive from the logger
 * current at that moment, not this one. Shutdown logs a last entry and flushes buffered events.
 */
using System;
using System.IO;
using System.Threading;
using Solsarel.Cnc.Core.Settings;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;

namespace Solsarel.Mint.Diagnostics;

public static class MintDiagnosticLogging
{
    /// <summary>
    /// Created once per process. Because shared: true lets several processes append to the same
    /// file, this id tells their entries apart.
    /// </summary>
    public static Guid SessionId { get; } = Guid.NewGuid();
    public static string LogDirectory { get; private set; }
    public static string LogFilePattern { get; private set; }

    public static void Configure()
    {
        LogDirectory = Path.Combine(SettingsManager.BuildPerUserRootPath(), "diagnostics");
        Directory.CreateDirectory(LogDirectory);
        // Serilog inserts the day into the file name ahead of the extension.
        LogFilePattern = Path.Combine(LogDirectory, "mint-.log");

        // Debug and above are kept, except System and Microsoft sources, which are held to
        // Warning. Each file is capped at 1 GiB and not rolled on size, so writing for that day
        // stops at the cap. Fourteen files are retained.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .MinimumLevel.Override("System", LogEventLevel.Warning)
            .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
            .Enrich.FromLogContext()
            .Enrich.With(new ThreadIdEnricher())
            .Enrich.WithProperty("Application", "Mint")
            .Enrich.WithProperty("SessionId", SessionId)
            .WriteTo.File(
                LogFilePattern,
                rollingInterval: RollingInterval.Day,
                fileSizeLimitBytes: 1024L * 1024L * 1024L,
                retainedFileCountLimit: 14,
                rollOnFileSizeLimit: false,
                shared: true,
                outputTemplate: "{Timestamp:O} [{Level:u3}] (T{ThreadId}) {SourceContext} {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        Log.ForContext(typeof(MintDiagnosticLogging)).Information("Mint diagnostic logging configured at {LogFilePattern}", LogFilePattern);
    }

    public static void Shutdown()
    {
        Log.ForContext(typeof(MintDiagnosticLogging)).Information("Mint diagnostic logging shutting down");
        Log.CloseAndFlush();
    }

    private sealed class ThreadIdEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // AddPropertyIfAbsent keeps any ThreadId already set on the event.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ThreadId", Thread.CurrentThread.ManagedThreadId));
        }
    }
}
