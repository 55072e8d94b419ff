/*
 * Base INI section that writes only its "[TITLE]" header line, or "[NOLABEL]" when no title is
 * set; the opts argument is not used here.
 */
using Solsarel.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    public class IniSection : IIniData
    {
        public string IniSectionTitle { get; protected set; }

        public virtual void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            if (IniSectionTitle == null)
                sb.Append("[NOLABEL]");
            else
                sb.Append("[" + IniSectionTitle + "]");
            sb.AppendUnixNewLine();
        }
    }
}
