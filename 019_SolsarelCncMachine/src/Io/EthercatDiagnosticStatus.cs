/*
 * Holds one EtherCAT node's diagnostic state for display, combining the node's identity with a
 * status, detail text, fault and ready flags, and expected-versus-actual text. Every value is set
 * once in the constructor and is read-only afterwards.
 */
using Solsarel.Cnc.Configuration;

namespace Solsarel.Cnc.Machine.Io
{
    public sealed class EthercatDiagnosticStatus
    {
        /// <summary>
        /// Name and DisplayName read through Node, so a null node fails only when those are read,
        /// not at construction.
        /// </summary>
        public EthercatDiagnosticNode Node { get; }

        /// <summary>Short HAL prefix, for example d6e5:003.</summary>
        public string Name => Node.Prefix;

        /// <summary>LinuxCNC bus/slave name.</summary>
        public string DisplayName => Node.DisplayName;

        /// <summary>
        /// Faulted and Ready are stored as given; the constructor does not check them against each
        /// other or against Status.
        /// </summary>
        public string Status { get; }
        public string Detail { get; }
        public bool Faulted { get; }
        public bool Ready { get; }

        /// <summary>Human-readable expected-vs-actual summary.</summary>
        public string Summary { get; }

        /// <summary>Expected runtime values, when relevant.</summary>
        public string Expected { get; }

        /// <summary>Actual runtime values, when available.</summary>
        public string Actual { get; }

        /// <summary>
        /// No argument is validated; when omitted, Summary and Expected default to empty and Actual
        /// to "Unavailable".
        /// </summary>
        public EthercatDiagnosticStatus(EthercatDiagnosticNode node,
                                       string status,
                                       string detail,
                                       bool faulted,
                                       bool ready,
                                       string summary = "",
                                       string expected = "",
                                       string actual = "Unavailable")
        {
            Node = node;
            Status = status;
            Detail = detail;
            Faulted = faulted;
            Ready = ready;
            Summary = summary;
            Expected = expected;
            Actual = actual;
        }
    }
}
