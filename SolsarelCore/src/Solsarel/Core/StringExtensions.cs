using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Solsarel.Core
{
    /// <summary>
    /// String helpers used across the suite: loose name comparison, unique names, path slashes,
    /// key=value comments and Unix line endings for files written to the controller.
    /// </summary>
    public static class StringExtensions
    {
        private static readonly Regex IndexSuffix = new Regex(@"\s\((\d+)\)$", RegexOptions.Compiled);

        /// <summary>
        /// True when both strings are equal ignoring case and every whitespace character; two
        /// nulls are equal, a null and a string are not.
        /// </summary>
        public static bool CompareLowerNoWhitespace(this string value, string other)
        {
            if (value == null || other == null)
            {
                return value == null && other == null;
            }

            return string.Equals(value.RemoveWhiteSpace().ToLowerInvariant(), other.RemoveWhiteSpace().ToLowerInvariant(), StringComparison.Ordinal);
        }

        /// <summary>True when either string contains the other, ignoring case.</summary>
        public static bool EitherContainsLowerInvariant(this string value, string other)
        {
            if (other == null)
            {
                return false;
            }

            var a = value.ToLowerInvariant();
            var b = other.ToLowerInvariant();
            return a.Contains(b) || b.Contains(a);
        }

        /// <summary>
        /// Appends " (index)" to the string, or replaces the index an earlier call appended:
        /// "Steel" and 2 give "Steel (2)", "Steel (2)" and 3 give "Steel (3)".
        /// </summary>
        public static string CreateOrUpdateStringWithIndex(this string value, int index)
        {
            if (value == null)
            {
                return null;
            }

            var root = IndexSuffix.Replace(value, string.Empty);
            return $"{root} ({index})";
        }

        /// <summary>Removes every whitespace character.</summary>
        public static string RemoveWhiteSpace(this string value)
        {
            if (value == null)
            {
                return null;
            }

            return new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// Replaces every character that may not stand in a file name (and whitespace) with the
        /// replacement character.
        /// </summary>
        public static string NormalizeForFileName(this string value, char replacement)
        {
            if (value == null)
            {
                return null;
            }

            var invalid = System.IO.Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(value.Select(c => invalid.Contains(c) || char.IsWhiteSpace(c) ? replacement : c).ToArray());
        }

        /// <summary>
        /// Turns backslashes into forward slashes and collapses repeated slashes (a leading
        /// double slash of a network path stays).
        /// </summary>
        public static string NormalizeFileSlashes(this string path)
        {
            if (path == null)
            {
                return null;
            }

            var slashed = path.Replace('\\', '/');
            var lead = slashed.StartsWith("//", StringComparison.Ordinal) ? "//" : string.Empty;
            var rest = Regex.Replace(slashed.Substring(lead.Length), "/{2,}", "/");
            return lead + rest;
        }

        /// <summary>
        /// Normalizes the slashes of a directory path and makes it end with exactly one slash, so
        /// a file name can be appended directly.
        /// </summary>
        public static string NormalizeDirectory(this string path)
        {
            if (path == null)
            {
                return null;
            }

            var normalized = path.NormalizeFileSlashes();
            return normalized.EndsWith("/", StringComparison.Ordinal) ? normalized : normalized + "/";
        }

        /// <summary>
        /// Parses "key=value" (with any of the given assignment operators) out of a line or a
        /// program comment such as "(MATERIAL=MILD STEEL)" or "; Plasma: XPR". The text inside
        /// the comment's parentheses (or after ';') is split at the first operator; key and value
        /// are trimmed. Null when there is no operator or the key is empty.
        /// </summary>
        public static KeyValuePair<string, string>? ParseForKvp(this string line, char[] assignmentOperators)
        {
            if (string.IsNullOrWhiteSpace(line) || assignmentOperators == null || assignmentOperators.Length == 0)
            {
                return null;
            }

            var text = line.Trim();
            int open = text.IndexOf('(');
            if (open >= 0)
            {
                int close = text.LastIndexOf(')');
                text = close > open ? text.Substring(open + 1, close - open - 1) : text.Substring(open + 1);
            }
            else if (text.StartsWith(";", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }

            int split = text.IndexOfAny(assignmentOperators);
            if (split < 0)
            {
                return null;
            }

            var key = text.Substring(0, split).Trim();
            if (key.Length == 0)
            {
                return null;
            }

            return new KeyValuePair<string, string>(key, text.Substring(split + 1).Trim());
        }

        /// <summary>Turns Windows and old Mac line endings into '\n'.</summary>
        public static string ConvertNewlinesToUnix(this string value)
        {
            return value?.Replace("\r\n", "\n").Replace('\r', '\n');
        }

        /// <summary>Makes the text end with exactly one newline character.</summary>
        public static string CleanupEndOfFileNewLines(this string value, char newLine)
        {
            if (value == null)
            {
                return null;
            }

            return value.TrimEnd('\r', '\n') + newLine;
        }

        /// <summary>Appends the text and a '\n', whatever the platform's newline.</summary>
        public static StringBuilder AppendUnixLine(this StringBuilder builder, string value = "")
        {
            return builder.Append(value).Append('\n');
        }

        /// <summary>Appends a '\n'.</summary>
        public static StringBuilder AppendUnixNewLine(this StringBuilder builder)
        {
            return builder.Append('\n');
        }
    }
}
