// Stand-in for the devDept library's line entity (devDept.Velsadex.Entities.Line).
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Velsadex.Entities
{
    public class Line : Entity
    {
        public Point3D StartPoint { get; private set; }
        public Point3D EndPoint { get; private set; }

        public Line(Point3D start, Point3D end)
        {
            StartPoint = new Point3D(start.X, start.Y, start.Z);
            EndPoint = new Point3D(end.X, end.Y, end.Z);
        }

        internal override IEnumerable<Point3D> GetVertices()
        {
            yield return StartPoint;
            yield return EndPoint;
        }

        public override void TransformBy(Transformation transformation)
        {
            StartPoint = transformation * StartPoint;
            EndPoint = transformation * EndPoint;
        }
    }
}
