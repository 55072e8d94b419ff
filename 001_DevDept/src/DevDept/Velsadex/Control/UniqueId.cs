/*
 * Holds an identifier made of one long part, two word parts and eight byte parts, and prints it as
 * eleven dash-separated fields. FromReader fills the parts by reading them in sequence from an
 * EntropySource, in the same order as the constructor's parameters.
 */
namespace DevDept.Velsadex.Control
{
    internal sealed class UniqueId
    {
        /// <summary>
        /// The constructor stores every part as given, with no range checks.
        /// </summary>
        private long longPart;
        private int wordPart1;
        private int wordPart2;
        private int bytePart1;
        private int bytePart2;
        private int bytePart3;
        private int bytePart4;
        private int bytePart5;
        private int bytePart6;
        private int bytePart7;
        private int bytePart8;

        /// <summary>
        /// Constructor
        /// </summary>
        public UniqueId(long value, int word1, int word2, int byte1, int byte2, int byte3, int byte4, int byte5, int byte6, int byte7, int byte8)
        { longPart = value; wordPart1 = word1; wordPart2 = word2; bytePart1 = byte1; bytePart2 = byte2; bytePart3 = byte3; bytePart4 = byte4; bytePart5 = byte5; bytePart6 = byte6; bytePart7 = byte7; bytePart8 = byte8; }

        /// <summary>
        /// Returns the string representation of this object.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            // Every field uses the same format string from HexFormats.nao; a dash follows each
            // field except the last.
            b.Append(longPart.ToString(HexFormats.nao(1308363103))).Append('-');
            b.Append(wordPart1.ToString(HexFormats.nao(1308363103))).Append('-');
            b.Append(wordPart2.ToString(HexFormats.nao(1308363103))).Append('-');
            // Only the low 8 bits of each byte part are printed, so stored values of -1 and 255
            // produce the same text.
            b.Append((bytePart1 & 0xFF).ToString(HexFormats.nao(1308363103))).Append('-');
            b.Append((bytePart2 & 0xFF).ToString(HexFormats.nao(1308363103))).Append('-');
            b.Append((bytePart3 & 0xFF).ToString(HexFormats.nao(1308363103))).Append('-');
            b.Append((bytePart4 & 0xFF).ToString(HexFormats.nao(1308363103))).Append('-');
            b.Append((bytePart5 & 0xFF).ToString(HexFormats.nao(1308363103))).Append('-');
            b.Append((bytePart6 & 0xFF).ToString(HexFormats.nao(1308363103))).Append('-');
            b.Append((bytePart7 & 0xFF).ToString(HexFormats.nao(1308363103))).Append('-');
            b.Append((bytePart8 & 0xFF).ToString(HexFormats.nao(1308363103)));
            return b.ToString();
        }

        /// <summary>
        /// Gets a <see cref="UniqueId"/> object by reading its parts from the given source.
        /// </summary>
        public static UniqueId FromReader(EntropySource source)
        {
            // C# evaluates arguments left to right, so the reader yields one gmn, then two gmo,
            // then eight gmp, in field order.
            EntropyReader r = source.__n60c29ed94e8e7ab11b67f29e();
            return new UniqueId(r.gmn(), r.gmo(), r.gmo(), r.gmp(), r.gmp(), r.gmp(), r.gmp(), r.gmp(), r.gmp(), r.gmp(), r.gmp());
        }
    }
}
