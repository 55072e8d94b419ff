/*
 * Carries a user-facing message, a read-only list of per-service startup statuses, the controller
 * output and the command error, plus a Details text combining the last two.
 */
namespace Solsarel.Cnc.Machine.Launching
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;

    public sealed class RemoteServiceStartupException : Exception
    {
        public string UserMessage { get; }

        public string Details { get; }

        public IReadOnlyList<RemoteServiceStartupStatus> Services { get; }

        public string ControllerOutput { get; }

        public string CommandError { get; }

        /// <summary>
        /// Null arguments become empty values. The services are copied into a new list, so later
        /// changes to the source sequence do not show here.
        /// </summary>
        public RemoteServiceStartupException(string userMessage, IEnumerable<RemoteServiceStartupStatus>? services, string? controllerOutput = null, string? commandError = null)
            : base(userMessage)
        {
            this.UserMessage = userMessage;
            this.Services = new ReadOnlyCollection<RemoteServiceStartupStatus>((services ?? Enumerable.Empty<RemoteServiceStartupStatus>()).ToList());
            this.ControllerOutput = controllerOutput ?? string.Empty;
            this.CommandError = commandError ?? string.Empty;
            this.Details = BuildDetails(this.CommandError, this.ControllerOutput);
        }

        public RemoteServiceStartupException()
            : this("Controller startup failed.", null, null, null)
        {
        }

        public RemoteServiceStartupException(string message)
            : this(message, null, null, null)
        {
        }

        /// <summary>
        /// This form keeps the inner exception but leaves the services, outputs and Details empty.
        /// </summary>
        public RemoteServiceStartupException(string message, Exception innerException)
            : base(message, innerException)
        {
            this.UserMessage = message;
            this.Services = new ReadOnlyCollection<RemoteServiceStartupStatus>(new List<RemoteServiceStartupStatus>());
            this.ControllerOutput = string.Empty;
            this.CommandError = string.Empty;
            this.Details = string.Empty;
        }

        /// <summary>
        /// Puts the trimmed command error first, then a blank line, then the trimmed controller
        /// output. For example, error "e\n" and output " o " give "e", a blank line and "o". A
        /// single present value is returned alone.
        /// </summary>
        private static string BuildDetails(string commandError, string controllerOutput)
        {
            var builder = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(commandError))
            {
                builder.AppendLine(commandError.Trim());
            }

            if (!string.IsNullOrWhiteSpace(controllerOutput))
            {
                if (builder.Length > 0)
                {
                    builder.AppendLine();
                }

                builder.Append(controllerOutput.Trim());
            }

            return builder.ToString().Trim();
        }
    }

}
