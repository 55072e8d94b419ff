/*
 * Orders two entities for sorting by computing a flag for each through Workspace.aggl, then
 * passing both entities and their flags to the inherited mcp to decide the order.
 */
using devDept.Geometry;
using devDept.Velsadex;
using devDept.Velsadex.Entities;
using devDept.Velsadex.Headers;
using System.Xml.Serialization;
using devDept.Velsadex.Translators;
using P = devDept.Geometry.Point3D;
using L = devDept.Velsadex.LayerKeyedCollection;
using M = devDept.Velsadex.MaterialKeyedCollection;

internal sealed class EntitySortComparer : EntityComparerBase {
    /// <summary>
    /// Keeps no state of its own; the view point, layers and materials all go to the base class.
    /// </summary>
    public EntitySortComparer(P viewPoint, L layers, M materials)
        : base(viewPoint, layers, materials) {
    }
    /// <summary>
    /// Both flags use the same mcn and mco arguments, and mcp gets them in the same order as the
    /// entities.
    /// </summary>
    public override int Compare(Entity first, Entity second) {
        var firstFlag = Workspace.aggl(first, null, 
            mcn, mco, null);
        var secondFlag = Workspace.aggl(second, null, mcn, 
            mco, null);
        return mcp(first, second, firstFlag, secondFlag);
    }
}
