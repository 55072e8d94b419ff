using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Contributes a managed [SYSTEM_NC] kind (e.g. USER_M_PROCESSOR) to the generation
	/// run.
	/// </summary>
	public interface ISystemNcFileContributor
	{
		/// <summary>
		/// Templates for the contributed kinds are looked up through the registry.
		/// </summary>
		IEnumerable<MachineSystemNcFileConfig> GetSystemNcFileContributions(
			IEnumerable<ConfigKvp> opts, ISystemNcTemplateRegistry templates);
	}
}
