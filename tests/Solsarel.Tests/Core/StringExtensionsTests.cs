/*
 * Checks the string helpers: slash normalization for paths, key-value parsing of comment lines,
 * loose name comparison, index suffixes for copies, and Unix line endings.
 */
using System.Text;
using Solsarel.Core;
using Xunit;

namespace Solsarel.Tests.Core
{
    public class StringExtensionsTests
    {
        [Fact]
        public void PathsAreNormalizedToForwardSlashes()
        {
            // Backslashes become forward slashes, the doubled separator collapses to one, and a
            // directory gains a trailing slash.
            Assert.Equal("C:/jobs/parts/", @"C:\jobs\\parts".NormalizeDirectory());
            Assert.Equal("/home/nc/a.ngc", "/home//nc\\a.ngc".NormalizeFileSlashes());
            // The leading double slash of a network share survives, although a doubled slash
            // inside a path collapses.
            Assert.Equal("//server/share/x", @"\\server\share\x".NormalizeFileSlashes());
            Assert.Null(((string)null).NormalizeDirectory());
        }

        [Fact]
        public void CommentsParseIntoKeyAndValue()
        {
            var ops = new[] { '=', ':' };

            // Parentheses and surrounding spaces are stripped from both the key and the value.
            var kvp = "(MATERIAL = Mild Steel)".ParseForKvp(ops).Value;
            Assert.Equal("MATERIAL", kvp.Key);
            Assert.Equal("Mild Steel", kvp.Value);
            Assert.Equal("1.5", "; Thickness: 1.5".ParseForKvp(ops).Value.Value);
            // The split happens at the earliest operator in the text, ':' here, even though '='
            // comes first in the array; the later '=' stays in the value.
            Assert.Equal("a=b", "key:a=b".ParseForKvp(ops).Value.Value);
            // Text with no operator gives null, and so does an operator with an empty key.
            Assert.Null("G0 X1 Y2".ParseForKvp(ops));
            Assert.Null("(=nokey)".ParseForKvp(ops));
        }

        [Fact]
        public void NamesCompareLooselyAndCopiesGetAnIndex()
        {
            Assert.True("Mild Steel".CompareLowerNoWhitespace("mildsteel"));
            Assert.False("Mild Steel".CompareLowerNoWhitespace(null));
            // A name without an index gains " (n)", and a name that already has one gets it
            // replaced.
            Assert.Equal("Steel (2)", "Steel".CreateOrUpdateStringWithIndex(2));
            Assert.Equal("Steel (3)", "Steel (2)".CreateOrUpdateStringWithIndex(3));
        }

        [Fact]
        public void ControllerTextUsesUnixLineEndings()
        {
            var text = new StringBuilder().AppendUnixLine("[EMC]").AppendUnixNewLine().ToString();

            Assert.Equal("[EMC]\n\n", text);
            // CRLF becomes LF, and the run of trailing newlines is cut to a single one.
            Assert.Equal("a\nb\n", "a\r\nb\r\n\r\n".ConvertNewlinesToUnix().CleanupEndOfFileNewLines('\n'));
        }
    }
}
