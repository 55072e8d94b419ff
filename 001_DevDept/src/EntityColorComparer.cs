/*
 * Sorts entities by their resolved display color, looking each color up through the workspace and
 * passing both entities and colors to the inherited comparison helper.
 */
#pragma warning disable 1591

internal sealed class EntityColorComparer : EntityComparerBase
{
	public EntityColorComparer(devDept.Geometry.Point3D eyePosition, devDept.Velsadex.LayerKeyedCollection parentCollection, devDept.Velsadex.MaterialKeyedCollection materials) : base(eyePosition, parentCollection, materials)
	{
	}

	public override int Compare(devDept.Velsadex.Entities.Entity a, devDept.Velsadex.Entities.Entity b)
	{
		// Both colors are resolved with the same arguments, only the inherited Materials supplied,
		// so the two sides compare consistently.
		System.Drawing.Color color1 = devDept.Velsadex.Workspace.GetEntityColor(a, null, Materials, null);
		System.Drawing.Color color2 = devDept.Velsadex.Workspace.GetEntityColor(b, null, Materials, null);
		
		return CompareByColor (a, b, color1, color2);
	}
}
#pragma warning restore 1591
