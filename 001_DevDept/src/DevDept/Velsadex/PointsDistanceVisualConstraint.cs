using devDept.Velsadex.Entities;
using devDept.Geometry;
using devDept.Geometry.ConstraintSolver;
using devDept.Graphics;
using devDept.Velsadex.Translators;

namespace devDept.Velsadex {
	/// <inheritdoc />
	public class PointsDistanceVisualConstraint : ValueVisualConstraint {
		/// <inheritdoc />
		public PointsDistanceVisualConstraint(Viewport viewport, Dimension constraintDimension, PointsDistanceConstraint pointsDistanceConstraint)
			: base(viewport, constraintDimension, pointsDistanceConstraint) {
		}
	}
}
