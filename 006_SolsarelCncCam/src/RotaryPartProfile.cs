/*
 * Declares an empty class with no fields, members or behavior.
 */
namespace Solsarel.Cnc.Cam {
	public class RotaryPartProfile {
	}
}
