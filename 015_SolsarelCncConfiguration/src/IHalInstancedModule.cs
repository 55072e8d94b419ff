/*
 * A HAL module that can derive an instance name from an argument.
 */
namespace Solsarel.Cnc.Configuration
{
	public interface IHalInstancedModule : IHalModule
	{
		string GetInstanceName(object arg);
	}
}
