/*
 * Starts a controller launcher and waits until every required service reports Ready, polling every
 * 100 ms. Startup fails when the launcher service reports a command error, when the controller
 * exits with a nonzero code after it was seen running, or when the timeout passes. A CommandFailed
 * handler completes a TaskCompletionSource, which both records the error and wakes the wait early,
 * and the handler is detached in finally. Each failure becomes a RemoteServiceStartupException
 * carrying per-service statuses and the tail of the launcher output. RemoteServiceStartupStatus
 * turns known service names into display labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Bellefen.Core;
using Bellefen.Service;

namespace Solsarel.Cnc.Machine.Launching
{
    public static class RemoteServiceStartupMonitor
    {
        private const int PollIntervalMs = 100;
        private const int MaximumOutputCharacters = 16000;

        public static async Task StartAsync(
            ILauncherService launcherService,
            Launcher launcher,
            IEnumerable<IService> requiredServices,
            TimeSpan timeout,
            Action<int, int> reportProgress = null)
        {
            if (launcherService == null) throw new ArgumentNullException("launcherService");
            if (launcher == null) throw new ArgumentNullException("launcher");

            // A null service list counts as empty, so 0 of 0 ready makes the first poll return at
            // once.
            var services = (requiredServices ?? Enumerable.Empty<IService>()).ToList();
            // The sequence is recorded at the start so that the exit check only counts updates
            // made after this start.
            var initialSequence = launcher.UpdateSequence;
            var commandFailure = new TaskCompletionSource<string>();
            EventHandler<LauncherCommandErrorEventArgs> commandFailed = delegate(
                object sender,
                LauncherCommandErrorEventArgs args)
            {
                // TrySetResult keeps the first error message; later errors are ignored.
                commandFailure.TrySetResult(args.Message);
            };
            // The handler is attached before StartLauncher so that an error raised during that
            // call is still caught.
            launcherService.CommandFailed += commandFailed;

            var timer = Stopwatch.StartNew();
            var observedRunning = false;
            try
            {
                launcherService.StartLauncher(launcher);
                while (true)
                {
                    // The flag stays set once raised, so a later stop can be told apart from a
                    // launcher that has not started yet.
                    if (launcher.Running) observedRunning = true;

                    var readyCount = services.Count(x => x.Ready);
                    if (reportProgress != null)
                        reportProgress(readyCount, services.Count);
                    // Readiness is checked before the failure checks, so a poll that sees every
                    // service ready returns successfully even if an error arrived at the same
                    // time.
                    if (readyCount == services.Count) return;

                    if (commandFailure.Task.IsCompleted)
                    {
                        var message = await commandFailure.Task.ConfigureAwait(false);
                        throw Failure("Controller start failed.", launcher, services, message);
                    }

                    // An exit with code 0 is not treated as a failure here, so the loop continues
                    // until the services become ready or the timeout passes.
                    if (observedRunning && launcher.UpdateSequence > initialSequence &&
                        !launcher.Running && launcher.ReturnCode != 0)
                    {
                        throw Failure(
                            string.Format("Controller stopped during startup (exit code {0}).",
                                launcher.ReturnCode),
                            launcher,
                            services);
                    }

                    // Time is measured from before StartLauncher; a zero timeout fails on the
                    // first poll unless every service is already ready.
                    if (timer.Elapsed >= timeout)
                        throw Failure("Controller startup timed out.", launcher, services);

                    // Waits up to 100 ms but wakes as soon as a command error is recorded, so the
                    // check above reports it without delay.
                    await Task.WhenAny(Task.Delay(PollIntervalMs), commandFailure.Task).ConfigureAwait(false);
                }
            }
            finally
            {
                launcherService.CommandFailed -= commandFailed;
            }
        }

        private static RemoteServiceStartupException Failure(
            string message,
            Launcher launcher,
            IEnumerable<IService> services,
            string commandError = null)
        {
            var output = TrimOutput(launcher.OutputText);
            var statuses = services
                .Select(x => new RemoteServiceStartupStatus(x.Name, x.Ready))
                .ToList();
            return new RemoteServiceStartupException(message, statuses, output, commandError);
        }

        private static string TrimOutput(string output)
        {
            if (string.IsNullOrWhiteSpace(output)) return string.Empty;
            output = output.Trim();
            // Keeps the end of the output: a trimmed text of 20000 characters loses its first
            // 4000.
            return output.Length <= MaximumOutputCharacters
                ? output
                : output.Substring(output.Length - MaximumOutputCharacters);
        }
    }

    public sealed class RemoteServiceStartupStatus
    {
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public bool Ready { get; private set; }
        public string StatusText
        {
            get { return Ready ? "Ready" : "Not Ready"; }
        }

        public RemoteServiceStartupStatus(string name, bool ready)
        {
            Name = name ?? string.Empty;
            DisplayName = GetDisplayName(Name);
            Ready = ready;
        }

        private static string GetDisplayName(string name)
        {
            // Matching trims and ignores case, so " hal " becomes "HAL Service". An unknown name
            // is returned trimmed, and a blank name becomes "Unknown Service".
            switch ((name ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "STATUS": return "Status Service";
                case "COMMAND": return "Command Service";
                case "MESSAGE": return "Message Service";
                case "HAL": return "HAL Service";
                case "LAUNCHER": return "Launcher Service";
                default:
                    if (!string.IsNullOrWhiteSpace(name)) return name.Trim();
                    break;
            }
            return "Unknown Service";
        }
    }
}
