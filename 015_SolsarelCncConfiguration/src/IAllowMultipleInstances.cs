namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Marks a component type of which a config may hold more than one instance.
	/// </summary>
	public interface IAllowMultipleInstances
	{
	}
}
