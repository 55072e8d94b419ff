/*
 * Builds the fixed text of a launcher INI file with Unix line endings. It has a DEFAULT section
 * with manufacturer and type, and a MACHINE section whose command runs run.py against
 * machine/machine.ini.
 */
using System.Text;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    public static class MachinekitLauncherFile
    {
        public static string GetFileContents()
        {
            var sb = new StringBuilder();

            sb.AppendUnixLine("[DEFAULT]");
            sb.AppendUnixLine("manufacturer = Example Machine Works");
            sb.AppendUnixLine("type = CNC");
            // A blank line separates the two sections.
            sb.AppendUnixNewLine();

            sb.AppendUnixLine("[MACHINE]");
            sb.AppendUnixLine("name = Machine");
            sb.AppendUnixLine("command = python run.py machine/machine.ini");
            sb.AppendUnixLine("variant = default");

            return sb.ToString();            
        }
    }
}
