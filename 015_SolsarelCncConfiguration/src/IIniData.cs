using System.Collections.Generic;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
	public interface IIniData
	{
		/// <summary>
		/// Object generates its own ini data, if any (derived object can override to provide custom logic).
		/// This is automatically called by the master generator object
		/// </summary>
		void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts);
	}
}
