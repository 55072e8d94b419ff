// Stand-in for the devDept library's point entity (devDept.Velsadex.Entities.Point).
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class Point : Entity
    {
        internal Point3D Position { get; private set; }
        internal float Size { get; }

        public Point(Point3D position)
        {
            Position = new Point3D(position.X, position.Y, position.Z);
        }

        public Point(double x, double y, double z, float size)
        {
            Position = new Point3D(x, y, z);
            Size = size;
        }

        internal override IEnumerable<Point3D> GetVertices()
        {
            yield return Position;
        }

        public override void TransformBy(Transformation transformation) => Position = transformation * Position;
    }
}
