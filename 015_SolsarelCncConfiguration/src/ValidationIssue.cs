/*
 * Holds one validation finding, with its severity, message and optional source, and formats it for
 * display.
 */
namespace Solsarel.Cnc.Configuration
{
    public class ValidationIssue
    {
        public ValidationSeverity Severity { get; }
        public string Message { get; }
        public string? Source { get; }

        public ValidationIssue(ValidationSeverity severity, string message, string? source = null)
        {
            Severity = severity;
            Message = message;
            Source = source;
        }

        /// <summary>
        /// For example, a warning from source "Axis X" prints as "[WARNING] Axis X: message"; a
        /// null or empty source drops the prefix.
        /// </summary>
        public override string ToString()
        {
            var sev = Severity.ToString().ToUpperInvariant();
            if (!string.IsNullOrEmpty(Source))
                return $"[{sev}] {Source}: {Message}";
            return $"[{sev}] {Message}";
        }
    }
}
