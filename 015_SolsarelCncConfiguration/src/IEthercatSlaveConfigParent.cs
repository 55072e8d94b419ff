using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Parent that owns a list of EthercatSlaveConfigs.
	/// </summary>
	public interface IEthercatSlaveConfigParent
	{
		/// <summary>
		/// Lets a walker collect slaves nested under a parent config.
		/// </summary>
		IEnumerable<IEthercatSlaveConfig> GetChildEthercatSlaveConfigs();
	}
}
