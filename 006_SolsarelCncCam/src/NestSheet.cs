/*
 * Defines the tool path model. A Path keeps segments in the order they are added. Each segment
 * joins a start and end point, each a position plus a normal, and carries a motion type, tool,
 * feed modifier and optional plasma selection state. Arc segments add a center and a direction.
 */
namespace Solsarel.Cnc.Cam {
	public class Path {
		private System.Collections.Generic.List<PathSegment> segments_ = new System.Collections.Generic.List<PathSegment>();

		/// <summary>
		/// Returns a read-only wrapper, so segments can only be appended through AddSegment.
		/// </summary>
		public System.Collections.Generic.IReadOnlyList<PathSegment> Segments => segments_.AsReadOnly();

		public PathSegment GetLastSegment() {
			// Returns null instead of throwing when the path has no segments.
			return segments_.Count > 0 ? segments_[segments_.Count - 1] : null;
		}

		public void AddSegment( PathSegment segment ) {
			segments_.Add( segment );
		}
	}

	public class PathPoint {
		public Vector3 Point { get; set; }
		public Vector3 Normal { get; set; }
	}

	public class PathSegment {
		public PathPoint Start { get; set; }
		public PathPoint End { get; set; }
		public MotionType MotionType { get; set; }
		public ToolType Tool { get; set; }
		public double FeedModifier { get; set; } = 1.0;

		public Solsarel.Tech.Plasma.PlasmaTechSelectionState PlasmaConsumableSelectionState { get; set; } = null;
	}

	public class ArcPathSegment : PathSegment {
		public PathPoint Center { get; set; }
		public ArcPathDirection Direction { get; set; }
	}
}
