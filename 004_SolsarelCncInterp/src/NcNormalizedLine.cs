namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// A normalized line of NC code
    /// </summary>
    public class NcNormalizedLine
    {
        /// <summary>
        /// NC command contents without comments
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// NC comments without code
        /// </summary>
        public string Comment { get; set; }


        /// <summary>
        /// Either part may be null or empty; nothing is checked.
        /// </summary>
        public NcNormalizedLine(string command, string comment)
        {
            this.Command = command;
            this.Comment = comment;
        }
    }
}
