/*
 * Contract for writing a main config to an output directory, given a system-nc directory and
 * option pairs; the command handler calls Generate.
 */
using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
	public interface IMachineMainConfigGenerator
	{
		void GenerateConfigs(MachineMainConfig config,
			string outputDirectory, string systemNcDirectory, IEnumerable<ConfigKvp> opts);

		void Generate(MachineMainConfig config,
			string outputDirectory, string systemNcDirectory, IEnumerable<ConfigKvp> opts);
	}
}
