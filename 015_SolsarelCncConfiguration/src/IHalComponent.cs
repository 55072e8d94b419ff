/*
 * A HAL entry that also exposes its component name.
 */
namespace Solsarel.Cnc.Configuration
{
	public interface IHalComponent : IHalEntry
	{
		string ComponentName { get; }
	}
}
