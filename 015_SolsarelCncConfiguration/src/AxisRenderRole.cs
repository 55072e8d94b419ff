/*
 * Role an axis plays when rendered: none, rotary chuck, or tilt.
 */
namespace Solsarel.Cnc.Configuration
{
	public enum AxisRenderRole
	{
		None,
		RotaryChuck,
		Tilt
	}
}
