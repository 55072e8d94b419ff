using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// An object that exposes its config keys that are fashable with a repectable label
	/// </summary>
	public interface IFlashConfigurableKeys
	{
		/// <summary>
		/// Group label under which the keys are shown together.
		/// </summary>
		string FlashConfigGroup { get; }

		IEnumerable<FlashConfigurableKey> GetFlashConfigurableKeys();
	}
}
