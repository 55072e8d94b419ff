namespace Solsarel.Cnc.Interp
{
    using Solsarel.Core.Numeric;

    /// <summary>
    /// Observable that provides information about the last block NC code block
    /// executed as well as the position of the tool in relation to that code.
    /// </summary>
    public class NcLastExecutedInfo
    {
        /// <summary>
        /// Position of the interpreter after execution of the corresponding code block
        /// </summary>
        public Position InterpPosition { get; }

        /// <summary>
        /// The last code block executed by the interpreter
        /// </summary>
        public NcCodeBlock Block { get; }

        /// <summary>
        /// Origin index the interpreter had when the block finished.
        /// </summary>
        public int InterpOriginIndex {get;}

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="block">The last code block executed</param>
        /// <param name="interpPosition">The position of the interp after execution</param>
        public NcLastExecutedInfo(NcCodeBlock block, Position interpPosition, int interpOriginIndex)
        {
            this.Block = block;
            this.InterpPosition = interpPosition;
            this.InterpOriginIndex = interpOriginIndex;
        }
    }
}
