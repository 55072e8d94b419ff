/*
 * Forces an output false or true, or uses the calculated value (zero).
 */
namespace Solsarel.Cnc.Configuration
{
	public enum MachinePositionDependentOutputForceValue
	{
		False = -1,
		Calculated = 0,
		True = 1,
	}
}
