using System;
using System.Collections.Generic;
using System.Text;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Converts the probe-cycle calls of older CAM posts, which called the cycle subroutines
    /// directly (O&lt;probe_rect_tube&gt; call [..] ...), into the torch probe remaps G15.n that
    /// the machine configuration declares. The positional arguments become the remap's words in
    /// the order its wrapper passes them back to the subroutine (MachineProbeConfig); the
    /// arguments the wrapper computes itself are dropped.
    /// </summary>
    public static class LegacyProbeRemapConverter
    {
        private static readonly Dictionary<string, (string Remap, string Words)> Cycles =
            new Dictionary<string, (string, string)>(StringComparer.Ordinal)
            {
                { "PROBE_RECT_TUBE", ("G15.1", "XYREPDZ") },
                { "PROBE_ROUND_TUBE", ("G15.2", "XPDZ") },
                { "PROBE_STRUCT_ANGLE", ("G15.3", "XYREPQD") },
                { "PROBE_LEVEL_SURFACE", ("G15.4", "XEPLQ") },
            };

        /// <summary>
        /// Takes a normalized command (upper case, no blanks). Returns true and the remap line when
        /// the command is a legacy cycle call; otherwise false and the command unchanged.
        /// </summary>
        public static bool TryConvert(string command, out string remapped)
        {
            remapped = command;
            if (string.IsNullOrEmpty(command) || !command.StartsWith("O<", StringComparison.Ordinal))
            {
                return false;
            }

            int close = command.IndexOf('>');
            if (close < 0 || !Cycles.TryGetValue(command.Substring(2, close - 2), out var cycle))
            {
                return false;
            }

            string rest = command.Substring(close + 1);
            if (!rest.StartsWith("CALL", StringComparison.Ordinal))
            {
                return false;
            }

            var arguments = ReadArguments(rest.Substring(4));
            if (arguments == null)
            {
                return false;
            }

            var line = new StringBuilder(cycle.Remap);
            for (int i = 0; i < arguments.Count && i < cycle.Words.Length; i++)
            {
                line.Append(' ').Append(cycle.Words[i]).Append('[').Append(arguments[i]).Append(']');
            }

            remapped = line.ToString();
            return true;
        }

        /// <summary>
        /// Reads "[a][b]..." into a, b, ...; brackets inside an argument are kept. Anything else
        /// gives null.
        /// </summary>
        private static List<string> ReadArguments(string text)
        {
            var arguments = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] != '[')
                {
                    return null;
                }

                int depth = 0;
                int start = i + 1;
                for (; i < text.Length; i++)
                {
                    if (text[i] == '[') depth++;
                    else if (text[i] == ']' && --depth == 0) break;
                }

                if (i >= text.Length)
                {
                    return null;
                }

                arguments.Add(text.Substring(start, i - start));
                i++;
            }

            return arguments;
        }
    }
}
