/*
 * Role assigned to a probe: none, work probe, ohmic, or floating head.
 */
namespace Solsarel.Cnc.Configuration
{
	public enum ProbeRole
	{
		None,
		WorkProbe,
		Ohmic,
		FloatingHead
	}
}
