using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Implemented by any component-level config whose HAL module owns a pin
	/// indexed by a GPIO pin key config.
	/// </summary>
	public interface IGpioClaimProvider
	{
		/// <summary>
		/// Claims gathered across components to detect pins claimed twice.
		/// </summary>
		IEnumerable<GpioClaim> GetGpioClaims();
	}
}
