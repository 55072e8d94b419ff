namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// An empty code block
    /// </summary>
    public class NcEmptyBlock : NcCommandBlock
    {
        /// <summary>
        /// An empty line is kept as a block with empty normalized text instead of null, so it keeps
        /// its place in the file.
        /// </summary>
        public NcEmptyBlock()
        {
            this.BlockType = NcBlockType.Empty;
            this.NormalizedContents = string.Empty;
        }
    }
}
