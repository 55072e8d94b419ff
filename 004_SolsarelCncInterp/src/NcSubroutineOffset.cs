namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Where an O word was found: a subroutine definition, or the start of a loop, with the
    /// passes still to run for a repeat loop.
    /// </summary>
    public class NcSubroutineOffset
    {
        public string Name { get; set; }

        public NcInterpOCode Type { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Index of the O-word line in its file.
        /// </summary>
        public int LineIndex { get; set; }

        public int RepeatCount { get; set; }
    }
}
