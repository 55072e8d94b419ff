using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Implemented by component-level configs that are keyed by a sub-collection of
	/// owned key configs (e.g. axis, spindle).
	/// </summary>
	public interface IComponentOverlayIdentity
	{
		/// <summary>
		/// Items that together identify a component, so overlay layers can match it to its base.
		/// </summary>
		IEnumerable<object> GetOverlayIdentity();
	}
}
