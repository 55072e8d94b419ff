namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Marks a HAL module that provides the step generators (and the default GPIO instance) for
	/// the axes; the generator picks the first such module as the stepgen provider.
	/// </summary>
	public interface IMachineStepgenProvider
	{
	}
}
