/*
 * Contract for laying a config over a base config object and returning the result.
 */
namespace Solsarel.Cnc.Configuration
{
	public interface IOverlayableConfig
	{
		object OverlayOnBase(object baseConfig);
	}
}
