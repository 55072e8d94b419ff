/*
 * Carries the conflicts found by GpioClaimConflictDetector. Its message is a heading followed by
 * one indented line per conflict, using each conflict's ToString form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    public class GpioClaimConflictException : Exception
    {
        public IReadOnlyList<GpioClaimConflict> Conflicts { get; }

        public GpioClaimConflictException(IReadOnlyList<GpioClaimConflict> conflicts)
            : base(BuildMessage(conflicts))
        {
            Conflicts = conflicts;
        }

        private static string BuildMessage(IReadOnlyList<GpioClaimConflict> conflicts)
        {
            // The message is built before the constructor body runs.
            return "GPIO pin claim conflicts detected:" + Environment.NewLine
                + string.Join(Environment.NewLine, conflicts.Select(c => "  " + c.ToString()));
        }
    }
}
