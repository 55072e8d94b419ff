namespace Solsarel.Cnc.Configuration.Gui
{
	/// <summary>
	/// Marks an editing view model of a machine config or one of its components.
	/// </summary>
	public interface IMachineConfigVm
	{
	}
}
