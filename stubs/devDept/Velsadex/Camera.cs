// Stand-in for the devDept library's camera (devDept.Velsadex.Camera): a simple camera looking at a
// target along a view direction, orthographic or perspective, with near and far planes, mapping
// between world points and screen pixels (x from the left, y from the bottom, z a 0..1 depth).
using System;
using System.Linq;
using devDept.Geometry;
using devDept.Velsadex.Entities;

namespace devDept.Velsadex
{
    public class Camera
    {
        private const double FIELD_OF_VIEW = Math.PI / 4;

        public projectionType ProjectionMode { get; set; } = projectionType.Perspective;

        internal Point3D Target { get; private set; } = new Point3D();
        internal Vector3D Direction { get; private set; } = Vector3D.AxisY;
        internal Vector3D Up { get; private set; } = Vector3D.AxisZ;
        internal double Distance { get; private set; } = 100;
        /// <summary>The world height the orthographic view shows.</summary>
        internal double Height { get; private set; } = 100;
        internal double Near { get; private set; } = 1;
        internal double Far { get; private set; } = 1000;

        internal Point3D Location => Target.Offset(Direction, -Distance);
        private Vector3D Right => Vector3D.Cross(Direction, Up).Normalized();
        private Vector3D ScreenUp => Vector3D.Cross(Right, Direction);

        public Plane NearPlane => new Plane(Location.Offset(Direction, Near), Direction);
        public Plane FarPlane => new Plane(Location.Offset(Direction, Far), Direction);

        internal void SetView(viewType view)
        {
            switch (view)
            {
                case viewType.Front:
                    Direction = Vector3D.AxisY;
                    break;
                case viewType.RightBottomFront:
                    // Seen from the right (+X), from below (-Z) and from the front (-Y).
                    Direction = new Vector3D(-1, 1, 1).Normalized();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(view));
            }
            Up = Vector3D.AxisZ;
        }

        /// <summary>Centres the box and sizes the view so all of it shows at the given width/height ratio.</summary>
        internal void Fit(Point3D min, Point3D max, double aspect)
        {
            Target = BoundingBox.Center(min, max);
            double halfWidth = 0, halfHeight = 0, radius = 0;
            foreach (Point3D corner in BoundingBox.Corners(min, max))
            {
                var d = (corner - Target).AsVector;
                halfWidth = Math.Max(halfWidth, Math.Abs(Vector3D.Dot(d, Right)));
                halfHeight = Math.Max(halfHeight, Math.Abs(Vector3D.Dot(d, ScreenUp)));
                radius = Math.Max(radius, d.Length);
            }
            if (aspect <= 0)
                aspect = 1;
            Height = Math.Max(2 * Math.Max(halfHeight, halfWidth / aspect) * 1.05, 1e-6);
            Distance = ProjectionMode == projectionType.Orthographic
                ? 2 * radius + 1
                : Height / 2 / Math.Tan(FIELD_OF_VIEW / 2) + radius;
            AdjustNearAndFar(min, max);
        }

        /// <summary>Sets near and far just outside the box's depth range, the near plane kept in front of the eye.</summary>
        internal void AdjustNearAndFar(Point3D min, Point3D max)
        {
            var depths = BoundingBox.Corners(min, max).Select(c => Vector3D.Dot((c - Location).AsVector, Direction)).ToList();
            double margin = Math.Max(depths.Max() - depths.Min(), 1) * 0.01;
            Far = Math.Max(depths.Max() + margin, 2e-3);
            Near = Math.Max(depths.Min() - margin, Far * 1e-4);
        }

        internal Point3D WorldToScreen(Point3D p, double width, double height)
        {
            var d = (p - Location).AsVector;
            double x = Vector3D.Dot(d, Right), y = Vector3D.Dot(d, ScreenUp), z = Vector3D.Dot(d, Direction);
            double aspect = height > 0 ? width / height : 1;
            double halfHeight = ProjectionMode == projectionType.Orthographic ? Height / 2 : z * Math.Tan(FIELD_OF_VIEW / 2);
            double ndcX = x / (halfHeight * aspect), ndcY = y / halfHeight;
            return new Point3D((ndcX + 1) / 2 * width, (ndcY + 1) / 2 * height, (z - Near) / (Far - Near));
        }

        /// <summary>The line through a screen pixel (y from the bottom) into the scene.</summary>
        internal void ScreenRay(double sx, double sy, double width, double height, out Point3D origin, out Vector3D direction)
        {
            double aspect = width / height;
            double ndcX = 2 * sx / width - 1, ndcY = 2 * sy / height - 1;
            if (ProjectionMode == projectionType.Orthographic)
            {
                origin = Location.Offset(Right, ndcX * Height / 2 * aspect).Offset(ScreenUp, ndcY * Height / 2);
                direction = new Vector3D(Direction.X, Direction.Y, Direction.Z);
                return;
            }
            double t = Math.Tan(FIELD_OF_VIEW / 2);
            origin = Location;
            direction = new Vector3D(
                Direction.X + Right.X * ndcX * t * aspect + ScreenUp.X * ndcY * t,
                Direction.Y + Right.Y * ndcX * t * aspect + ScreenUp.Y * ndcY * t,
                Direction.Z + Right.Z * ndcX * t * aspect + ScreenUp.Z * ndcY * t);
        }
    }
}
