using devDept.Velsadex.Entities;
using devDept.Geometry;
using devDept.Geometry.ConstraintSolver;
using devDept.Graphics;
using devDept.Velsadex.Translators;

namespace devDept.Velsadex {
	/// <inheritdoc />
	public class PointLineDistanceVisualConstraint : ValueVisualConstraint {
		/// <inheritdoc />
		public PointLineDistanceVisualConstraint(Viewport viewport, Dimension constraintDimension, PointLineDistanceConstraint pointLineDistanceConstraint)
			: base(viewport, constraintDimension, pointLineDistanceConstraint) {
		}
	}
}
