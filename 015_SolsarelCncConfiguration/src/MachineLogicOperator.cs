/*
 * Logical operators for machine config logic: and, or, xor, not.
 */
namespace Solsarel.Cnc.Configuration
{
	public enum MachineLogicOperator
	{
		And,
		Or,
		Xor,
		Not
	}
}
