/*
 * Defines three enum states whose implicit values are 0, 1 and 2, in declared order.
 */
namespace Solsarel.Mint.Workspaces.Status {
	public enum MachineStatusValueState {
		Ok,
		Warning,
		Active
	}
}
