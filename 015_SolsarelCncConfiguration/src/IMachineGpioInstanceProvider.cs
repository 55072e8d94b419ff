/*
 * Flags whether a GPIO instance provider is the default one and whether it is optional.
 */
namespace Solsarel.Cnc.Configuration
{
	public interface IMachineGpioInstanceProvider
	{
		bool IsDefaultGpioProvider { get; }
		bool IsOptional { get; }
	}
}
