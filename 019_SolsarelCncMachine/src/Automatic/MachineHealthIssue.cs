/*
 * Holds one immutable health issue. It is built either by copying the fields of a configured abort
 * cause definition or directly from separate values.
 */
using System;
using Solsarel.Cnc.Configuration;

namespace Solsarel.Cnc.Machine.Automatic
{
  public sealed class MachineHealthIssue
  {
    public string Key { get; }
    public string Title { get; }
    public string Detail { get; }
    public MachineAbortCauseHealthSeverity Severity { get; }
    public bool BlocksRun { get; }
    public bool StatusWorkspaceHint { get; }

    public MachineHealthIssue(MachineAbortCauseDefinition cause)
    {
      if (cause == null)
      {
        throw new ArgumentNullException(nameof(cause));
      }

      Key = cause.Key;
      Title = cause.DisplayName;
      Detail = cause.Details;
      Severity = cause.HealthSeverity;
      BlocksRun = cause.BlocksRun;
      StatusWorkspaceHint = cause.StatusWorkspaceHint;
    }

    /// <summary>
    /// This constructor does not check its arguments for null, and it always sets
    /// StatusWorkspaceHint to true instead of taking it from a definition.
    /// </summary>
    internal MachineHealthIssue(
      string key,
      string title,
      string detail,
      MachineAbortCauseHealthSeverity severity,
      bool blocksRun)
    {
      Key = key;
      Title = title;
      Detail = detail;
      Severity = severity;
      BlocksRun = blocksRun;
      StatusWorkspaceHint = true;
    }
  }
}
