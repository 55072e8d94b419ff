namespace Solsarel.Cnc.Interp
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One level of the call stack: where to return to, and the caller's local parameters
    /// (#1-#30 and its local named parameters) to restore on return.
    /// </summary>
    public class NcSubroutineContext
    {
        public string SubroutineName { get; set; }

        public NcInterpCallType CallType { get; set; }

        public string ReturnFileName { get; set; }

        /// <summary>
        /// Index of the line to continue with after the call returns.
        /// </summary>
        public int ReturnLineIndex { get; set; }

        public double[] SavedParameters { get; } = new double[30];

        public Dictionary<string, double> LocalNamedParameters { get; set; } = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
    }
}
