// Stand-in for the devDept library's internal entity comparer base, which part 001's entity
// comparers derive from: the order in which a view draws its entities. Opaque entities come first,
// grouped by colour; translucent ones follow from the farthest to the nearest to the eye, so each
// is blended over what lies behind it.
using System.Collections.Generic;
using System.Drawing;
using devDept.Geometry;
using devDept.Velsadex;
using devDept.Velsadex.Entities;

internal abstract class EntityComparerBase : IComparer<Entity>
{
    private readonly Point3D eyePosition_;

    /// <summary>The layers the entities' colours are resolved in.</summary>
    internal readonly LayerKeyedCollection mcn;

    /// <summary>The materials the entities' colours are resolved in.</summary>
    internal readonly MaterialKeyedCollection mco;

    protected EntityComparerBase(Point3D eyePosition, LayerKeyedCollection layers, MaterialKeyedCollection materials)
    {
        eyePosition_ = eyePosition;
        mcn = layers;
        mco = materials;
    }

    protected MaterialKeyedCollection Materials => mco;

    public abstract int Compare(Entity a, Entity b);

    /// <summary>By translucency as <see cref="mcp"/>, then by colour.</summary>
    protected int CompareByColor(Entity a, Entity b, Color colorA, Color colorB)
    {
        int order = mcp(a, b, colorA.A < 255, colorB.A < 255);
        return order != 0 ? order : colorA.ToArgb().CompareTo(colorB.ToArgb());
    }

    /// <summary>
    /// Opaque (flag false) before translucent (flag true); two translucent entities farthest from the
    /// eye first; two opaque ones tie.
    /// </summary>
    internal int mcp(Entity a, Entity b, bool translucentA, bool translucentB)
    {
        if (translucentA != translucentB)
            return translucentA ? 1 : -1;
        if (!translucentA)
            return 0;
        return DistanceFromEye(b).CompareTo(DistanceFromEye(a));
    }

    private double DistanceFromEye(Entity entity)
    {
        Point3D min = entity.BoxMin, max = entity.BoxMax;
        if (min == null)
            BoundingBox.Of(entity.GetVertices(), out min, out max);
        return min == null ? 0 : BoundingBox.Center(min, max).DistanceTo(eyePosition_);
    }
}
