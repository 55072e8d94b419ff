// Stand-in for the devDept library's traversal parameters: the blocks that block references are
// resolved in and the transformation of the parent being traversed.
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class TraversalParams
    {
        internal BlockKeyedCollection Blocks { get; }
        internal Transformation Transformation { get; }

        public TraversalParams(BlockKeyedCollection blocks, Transformation transformation)
        {
            Blocks = blocks;
            Transformation = transformation;
        }
    }
}
