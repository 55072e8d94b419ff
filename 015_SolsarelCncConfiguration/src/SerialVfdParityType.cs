/*
 * Parity setting for a serial VFD link: none, even, or odd.
 */
namespace Solsarel.Cnc.Configuration
{
	public enum SerialVfdParityType
	{
		None,
		Even,
		Odd
	}
}
