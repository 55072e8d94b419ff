namespace Solsarel.Cnc.Nc.Rs274
{
    using System.Collections.Generic;
    using Solsarel.Cnc.Interp;

    /// <summary>
    /// One program line as read: its words with their evaluated values, its G and M codes, the
    /// parameter settings it makes and its O word.
    /// </summary>
    internal class Rs274Line
    {
        public Dictionary<char, double> Words { get; } = new Dictionary<char, double>();

        public List<GCode> GCodes { get; } = new List<GCode>();

        public List<int> MCodes { get; } = new List<int>();

        /// <summary>
        /// Settings in the order written: a numbered parameter has a null name.
        /// </summary>
        public List<(int Address, string Name, double Value)> Assignments { get; } = new List<(int, string, double)>();

        public uint? NNumber { get; set; }

        public string OName { get; set; }

        public NcInterpOCode OCode { get; set; }

        /// <summary>
        /// The condition of if, elseif, while and repeat, or the value of return and endsub.
        /// </summary>
        public double? OValue { get; set; }

        public List<double> OArguments { get; } = new List<double>();

        public bool Has(char letter) => this.Words.ContainsKey(letter);

        public double Get(char letter) => this.Words[letter];
    }
}
