using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Result envelope for the FlashOptions migration: the resulting options and a description
    /// of each change applied.
    /// </summary>
    public class FlashOptionMigrationResult
    {
        public List<ConfigKvp> Options { get; } = new List<ConfigKvp>();
        /// <summary>
        /// Changed is derived solely from this list, so a migration that alters Options without
        /// recording a change reports Changed as false.
        /// </summary>
        public List<string> Changes { get; } = new List<string>();
        public bool Changed => Changes.Count > 0;
    }
}
