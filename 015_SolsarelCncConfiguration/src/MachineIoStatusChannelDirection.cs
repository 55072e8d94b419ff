namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Shared Device-IO-Status channel direction.
	/// </summary>
	public enum MachineIoStatusChannelDirection
	{
		/// <summary>
		/// Explicit numeric values; keep them stable.
		/// </summary>
		Input = 0,
		Output = 1
	};
}
