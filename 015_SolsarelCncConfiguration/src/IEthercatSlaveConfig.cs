namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Common surface of every EthercatSlaveConfigs entry.
	/// </summary>
	public interface IEthercatSlaveConfig : IOverlayableConfig
	{
		/// <summary>
		/// Common identity and device-description fields for every slave entry.
		/// </summary>
		string SlaveId { get; }
		string EthercatSlaveType { get; }
		string EthercatFileName { get; }
	}
}
