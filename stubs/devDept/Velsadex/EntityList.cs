// Stand-in for the devDept library's entity list (devDept.Velsadex.EntityList): the entities of a
// view or block, regenerated (their bounding boxes rebuilt) on request.
using System.Collections.Generic;
using System.Drawing;
using devDept.Velsadex.Entities;

namespace devDept.Velsadex
{
    public class EntityList : List<Entity>
    {
        /// <summary>The blocks that block references in this list are resolved in (those of the owning view).</summary>
        internal BlockKeyedCollection Blocks { get; set; }

        /// <summary>Adds the entity on the named layer, coloured by itself.</summary>
        public void Add(Entity entity, string layerName, Color color)
        {
            entity.LayerName = layerName;
            entity.Color = color;
            entity.ColorMethod = colorMethodType.byEntity;
            Add(entity);
        }

        /// <summary>Regenerates the entities marked for it.</summary>
        public void Regen() => Regen(null);

        /// <summary>Regenerates the given entities, or when null those of the list marked for it.</summary>
        public void Regen(IList<Entity> entities)
        {
            var data = new TraversalParams(Blocks, null);
            foreach (Entity entity in entities ?? this)
            {
                if (entities == null && entity.RegenMode == regenType.None)
                    continue;
                entity.UpdateBoundingBox(data);
                entity.RegenMode = regenType.None;
            }
        }
    }
}
