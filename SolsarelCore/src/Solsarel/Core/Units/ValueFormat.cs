namespace Solsarel.Core.Units
{
    /// <summary>
    /// How values of a unit are shown: a base format for ordinary display and a fine one with
    /// more decimals, each with its number of decimals.
    /// </summary>
    public class ValueFormat
    {
        public string BaseFormatString { get; }

        public int BasePrecision { get; }

        public string FineFormatString { get; }

        public int FinePrecision { get; }

        public ValueFormat(int basePrecision, int finePrecision)
            : this(MakeFormat(basePrecision), basePrecision, MakeFormat(finePrecision), finePrecision)
        {
        }

        public ValueFormat(string baseFormatString, int basePrecision, string fineFormatString, int finePrecision)
        {
            BaseFormatString = baseFormatString;
            BasePrecision = basePrecision;
            FineFormatString = fineFormatString;
            FinePrecision = finePrecision;
        }

        /// <summary>"0" for no decimals, else "0." followed by that many zeros.</summary>
        public static string MakeFormat(int precision)
        {
            return precision <= 0 ? "0" : "0." + new string('0', precision);
        }
    }
}
