/*
 * Stores two Point3D corners of a 3D box, which the constructor and the get/set methods read and
 * replace.
 */
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
	internal sealed class Box3D
	{
		Point3D min;
		Point3D max;

		/// <summary>
		/// a becomes the min corner and b the max corner exactly as passed; their coordinates are
		/// never compared or swapped.
		/// </summary>
		public Box3D (Point3D a, Point3D b)
		{
			SetMinCorner (a);
			SetMaxCorner (b);
		}

		public Point3D GetMinCorner ()
		{
			return min;
		}

		public void SetMinCorner (Point3D a)
		{
			min = a;
		}

		public Point3D GetMaxCorner ()
		{
			return max;
		}

		public void SetMaxCorner (Point3D a)
		{
			max = a;
		}
	}
}
