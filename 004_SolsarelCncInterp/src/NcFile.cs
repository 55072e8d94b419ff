/*
 * Pairs an NC file's name and raw lines with its parsed blocks; Blocks starts empty rather than
 * null.
 */
namespace Solsarel.Cnc.Interp
{
    using System.Collections.Generic;

    /// <summary>
    /// An NC code file
    /// </summary>
    public class NcFile
    {
        public string FileName { get; set; }

        public string[] RawContents { get; set; }

        public List<NcCodeBlock> Blocks { get; set; } = new List<NcCodeBlock>();
    }
}
