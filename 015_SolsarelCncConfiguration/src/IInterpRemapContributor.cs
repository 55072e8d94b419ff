using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Contributes task-level [RS274NGC] REMAP entries independently of kinematics.
	/// </summary>
	public interface IInterpRemapContributor
	{
		/// <summary>
		/// Remaps may vary with the selected build options.
		/// </summary>
		IEnumerable<MachineRemapConfig> GetRemapContributions(
			IEnumerable<ConfigKvp> opts);
	}
}
