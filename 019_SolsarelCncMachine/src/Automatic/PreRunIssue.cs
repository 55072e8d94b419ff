using System;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// One problem a pre-run check found in a program about to run: an error stops the run, a
    /// warning lets the operator go on; an overridable issue carries the action that overrides it.
    /// </summary>
    public record PreRunIssue(
        string Description,
        string Advice,
        bool IsWarning = false,
        bool IsOverridable = false,
        Action OverrideAction = null);
}
