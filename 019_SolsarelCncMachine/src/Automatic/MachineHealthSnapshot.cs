/*
 * Holds an immutable view of machine health: the overall state, the active issues, whether a run
 * is allowed and a bit mask.
 */
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Machine.Automatic
{
  public sealed class MachineHealthSnapshot
  {
    public MachineHealthState OverallState { get; }
    public IReadOnlyList<MachineHealthIssue> ActiveIssues { get; }
    public bool RunAllowed { get; }
    public uint ActiveMask { get; }

    public MachineHealthSnapshot(
      MachineHealthState overallState,
      IEnumerable<MachineHealthIssue> activeIssues,
      bool runAllowed,
      uint activeMask)
    {
      OverallState = overallState;
      // A null issue sequence becomes an empty list. ToList copies the items, so later changes to
      // the caller's collection do not change this snapshot.
      ActiveIssues = (activeIssues ?? Enumerable.Empty<MachineHealthIssue>()).ToList().AsReadOnly();
      RunAllowed = runAllowed;
      ActiveMask = activeMask;
    }
  }
}
