/*
 * Checks generated HAL text against its INI text and throws InvalidOperationException, tagged with
 * file name and line, at the first bad command. Validate reads the INI into a case-insensitive
 * "SECTION.KEY" map. It then walks the HAL lines, strips comments, joins backslash-continued lines
 * and passes each whole command to ValidateLine. ValidateLine tokenizes the command and rejects a
 * newinst that lacks names. It asks NameArguments which tokens are HAL names and what byte limit
 * applies to each. Then it substitutes INI references and checks that each resolved name is
 * non-empty and within its UTF-8 byte limit.
 */
using System.Text;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Solsarel.Cnc.Configuration
{
    public static class HalEmissionValidator
    {
        /// <summary>
        /// A token is a double-quoted run, a single-quoted run, or a run with no whitespace and no
        /// '#'. Unquote strips the outer quotes later.
        /// </summary>
        private static readonly Regex Tokens = new Regex("\"[^\"]*\"|'[^']*'|[^\\s#]+", RegexOptions.Compiled);
        /// <summary>
        /// Both alternatives fill the same "key" group, so "[AXIS_X](MAX)" and "[AXIS_X]MAX" both
        /// look up "AXIS_X.MAX". The bare form stops at a character outside [A-Za-z0-9_-], so in
        /// "[HM]NAME.out" only "[HM]NAME" is replaced.
        /// </summary>
        private static readonly Regex IniReference = new Regex("\\[(?<section>[^\\]]+)\\](?:\\((?<key>[^)]+)\\)|(?<key>[A-Za-z0-9_-]+))", RegexOptions.Compiled);

        public static void Validate(string hal, string ini, string filename)
        {
            var values = ReadIni(ini);
            using (var reader = new StringReader(hal))
            {
                string line;
                int lineNumber = 0;
                var currentLine = new StringBuilder();
                // Holds the first physical line of a continued command, so an error points to
                // where the command starts, not where it ends.
                int currentLineNumber = 1;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;
                    if (currentLine.Length == 0)
                        currentLineNumber = lineNumber;
                    // The comment is stripped before the backslash test, so "setp a 1 \ # note"
                    // still continues onto the next line.
                    var active = StripComment(line).TrimEnd();
                    var term = active.EndsWith("\\", StringComparison.Ordinal);
                    // The backslash is replaced by a space, so the last token of one part and the
                    // first token of the next stay separate.
                    currentLine.Append(term ? active.Substring(0, active.Length - 1) + " " : active);
                    if (!term)
                    {
                        ValidateLine(currentLine.ToString(), values, filename, currentLineNumber);
                        currentLine.Clear();
                    }
                }
                // Text ending on a continuation line is still validated rather than silently
                // dropped.
                if (currentLine.Length > 0)
                    ValidateLine(currentLine.ToString(), values, filename, currentLineNumber);
            }
        }

        private static void ValidateLine(string line, Dictionary<string, string> values, string filename, int lineNumber)
        {
            var tokens = Tokens.Matches(line).Cast<Match>().Select(m => Unquote(m.Value)).ToArray();
            // Blank lines and comment-only lines produce no tokens and are skipped.
            if (tokens.Length == 0) return;
            if (string.Equals(tokens[0], "newinst", StringComparison.OrdinalIgnoreCase) && (tokens.Length < 3 || string.IsNullOrWhiteSpace(tokens[1]) || string.IsNullOrWhiteSpace(tokens[2])))
                throw new InvalidOperationException($"{filename}:{lineNumber}: newinst requires a module name and an instance name. Command: {line.Trim()}");
            foreach (var item in NameArguments(tokens))
            {
                var token = item.Item1;
                // Each INI reference is replaced by its value before the length check. For
                // example, with HM.NAME=hm2, "[HM]NAME.out" becomes "hm2.out". An unknown
                // reference throws.
                var resolved = IniReference.Replace(token, match =>
                {
                    var key = match.Groups["section"].Value + "." + match.Groups["key"].Value;
                    if (!values.TryGetValue(key, out var value))
                        throw new InvalidOperationException($"{filename}:{lineNumber}: Cannot validate HAL name '{token}': INI reference '{match.Value}' is missing.");
                    return value;
                });
                if (string.IsNullOrWhiteSpace(resolved))
                    throw new InvalidOperationException($"{filename}:{lineNumber}: HAL name must not be empty. Command: {line.Trim()}");
                // The limit is counted in UTF-8 bytes, not characters, so a name with "é" counts
                // two bytes for that letter.
                if (Encoding.UTF8.GetByteCount(resolved) > item.Item2)
                    throw new InvalidOperationException($"{filename}:{lineNumber}: HAL name '{resolved}' is {Encoding.UTF8.GetByteCount(resolved)} bytes; maximum is {item.Item2}. Command: {line.Trim()}");
            }
        }

        private static IEnumerable<Tuple<string,int>> NameArguments(string[] tokens)
        {
            // Picks the HAL-name arguments of each command and pairs them with a limit of 41 or
            // 127 bytes. For net, every token after the command except the arrow tokens is limited
            // to 41.
            switch(tokens[0].ToLowerInvariant())
            {
                case "net": return Names(tokens.Skip(1).Where(t=>t!="=>"&&t!="<="&&t!="<=>"),41);
                case "linkps": case "linksp": case "linkpp": return Names(tokens.Skip(1).Take(2),41);
                case "newpin": case "newinst": return Names(tokens.Skip(1).Take(2),127);
                // For addf and delf the first argument gets the 127 limit and the second gets 41.
                case "addf": case "delf": return Names(tokens.Skip(1).Take(1),127).Concat(Names(tokens.Skip(2).Take(1),41));
                case "alias": return Names(tokens.Skip(2).Take(2),127);
                case "unalias": return Names(tokens.Skip(2).Take(1),127);
                // Checks the module name plus each comma-separated entry of a names= argument. For
                // example, "loadrt pid names=pid.x,pid.y" checks pid, pid.x and pid.y.
                case "loadrt": return Names(tokens.Skip(1).Take(1).Concat(tokens.Skip(2).Where(t=>t.StartsWith("names=",StringComparison.Ordinal)).SelectMany(t=>t.Substring(6).Split(','))),127);
                case "newsig": case "delsig": case "unlinkp": case "sets": case "gets": case "newthread": case "delthread": return Names(tokens.Skip(1).Take(1),41);
                case "delinst": case "newcomp": case "waitusr": case "setp": case "getp": case "ready": case "unloadusr": case "unloadrt": return Names(tokens.Skip(1).Take(1),127);
                // Commands not listed here yield no names, so their arguments go unchecked.
                default: return Enumerable.Empty<Tuple<string,int>>();
            }
        }
        private static IEnumerable<Tuple<string,int>> Names(IEnumerable<string> tokens,int limit){ return tokens.Select(t=>Tuple.Create(t,limit)); }

        /// <summary>
        /// Keys are "SECTION.KEY". Keys before any header get an empty section, as in ".KEY". The
        /// first occurrence of a key wins, and a null INI gives an empty map.
        /// </summary>
        private static Dictionary<string, string> ReadIni(string ini)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var section = string.Empty;
            using (var reader = new StringReader(ini ?? string.Empty))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = StripComment(line).Trim();
                    // A line is a section header only if it both starts with '[' and ends with ']'
                    // after trimming.
                    if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                    {
                        section = line.Substring(1, line.Length - 2);
                        continue;
                    }
                    var eq = line.IndexOf('=');
                    if (eq >= 0)
                    {
                        var key = section + "." + line.Substring(0, eq).Trim();
                        if (!values.ContainsKey(key))
                            values.Add(key, Unquote(line.Substring(eq + 1).Trim()));
                    }
                }
            }
            return values;
        }

        private static string Unquote(string value)
        {
            // Quotes are removed only when both ends carry the same quote character, so a
            // single-character value such as a lone '"' is returned unchanged.
            if (value.Length >= 2 && ((value[0] == '"' && value[value.Length - 1] == '"') || (value[0] == '\'' && value[value.Length - 1] == '\'')))
                return value.Substring(1, value.Length - 2);
            return value;
        }

        /// <summary>
        /// A '#' inside single or double quotes is kept. An unclosed quote protects the rest of the
        /// line from comment stripping.
        /// </summary>
        private static string StripComment(string line)
        {
            var quote = '\0';
            for (int i = 0; i < line.Length; i++)
            {
                if (quote != '\0')
                {
                    if (line[i] == quote) quote = '\0';
                }
                else if (line[i] == '"' || line[i] == '\'')
                    quote = line[i];
                else if (line[i] == '#')
                    return line.Substring(0, i);
            }
            return line;
        }
    }
}
