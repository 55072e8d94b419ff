// Stand-in for the devDept library's block reference (devDept.Velsadex.Entities.BlockReference): a
// named block placed by a transformation; its box is that of the block's entities as placed.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class BlockReference : Entity
    {
        public string BlockName { get; }
        public Transformation Transformation { get; set; } = new Transformation(1.0);

        public BlockReference(string blockName)
        {
            BlockName = blockName;
        }

        internal override IEnumerable<Point3D> GetWorldVertices(TraversalParams data)
        {
            BlockKeyedCollection blocks = data?.Blocks;
            if (blocks == null || BlockName == null || !blocks.Contains(BlockName))
                return Enumerable.Empty<Point3D>();
            Transformation placement = data.Transformation == null ? Transformation : data.Transformation * Transformation;
            var inner = new TraversalParams(blocks, placement);
            return blocks[BlockName].Entities.ToList().SelectMany(e => e.GetWorldVertices(inner));
        }

        public override void TransformBy(Transformation transformation)
        {
            Transformation = transformation * Transformation;
            RegenMode = regenType.RegenAndCompile;
        }
    }
}
