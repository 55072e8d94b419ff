namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// ETHERCAT slave that ALSO carries a Distributed-Clock block.
	/// </summary>
	public interface IEthercatDcSlaveConfig : IEthercatSlaveConfig, IOverlayableConfig
	{
		/// <summary>
		/// Slaves implementing this also carry DC settings to be overlaid.
		/// </summary>
		MachineEthercatDcConfig DcConfig { get; }
	}
}
