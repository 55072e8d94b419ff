/*
 * Lets a config object append its HAL entry text, given common components and options.
 */
using System.Collections.Generic;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
	public interface IHalEntry
	{
		void AppendHalEntry(StringBuilder sb,
			MachineConfigCommonComponents commonComps, IEnumerable<ConfigKvp> opts);
	}
}
