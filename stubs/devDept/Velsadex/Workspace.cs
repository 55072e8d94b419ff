// Stand-in for the devDept library's workspace (devDept.Velsadex.Workspace). In the library it is the
// base of the 3D views and the type a licence unlocks; here it is that licence type and holds the
// colour rules the views and part 001's comparers share. It is kept free of WPF so the entity
// classes and comparers load without it; the view is Design.
using System.Drawing;
using devDept.Velsadex.Entities;

namespace devDept.Velsadex
{
    public static class Workspace
    {
        /// <summary>
        /// The colour an entity is drawn with: its own, its layer's or its parent's as its colour
        /// method says (its own when the layer or parent is not given), replaced by the diffuse colour
        /// of its material when the materials hold it.
        /// </summary>
        internal static Color GetEntityColor(Entity entity, Entity parent, MaterialKeyedCollection materials, LayerKeyedCollection layers)
        {
            if (entity.MaterialName != null && materials != null && materials.Contains(entity.MaterialName))
                return materials[entity.MaterialName].Diffuse;
            switch (entity.ColorMethod)
            {
                case colorMethodType.byLayer:
                    return entity.LayerName != null && layers != null && layers.Contains(entity.LayerName) ? layers[entity.LayerName].Color : entity.Color;
                case colorMethodType.byParent:
                    return parent != null ? GetEntityColor(parent, null, materials, layers) : entity.Color;
                default:
                    return entity.Color;
            }
        }

        /// <summary>
        /// Whether the entity is translucent (drawn after the opaque ones): its colour, or the given
        /// override, has an alpha below 255.
        /// </summary>
        internal static bool aggl(Entity entity, Entity parent, LayerKeyedCollection layers, MaterialKeyedCollection materials, Color? colorOverride)
        {
            Color color = colorOverride ?? GetEntityColor(entity, parent, materials, layers);
            return color.A < 255;
        }
    }
}
