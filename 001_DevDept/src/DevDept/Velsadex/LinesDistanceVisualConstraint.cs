/*
 * Passes a viewport, a Dimension and a LinesDistanceConstraint straight to the
 * ValueVisualConstraint base, adding no members or logic of its own.
 */
using devDept.Velsadex.Entities;
using devDept.Geometry.ConstraintSolver;


namespace devDept.Velsadex
{
	public class LinesDistanceVisualConstraint : ValueVisualConstraint
	{
		public LinesDistanceVisualConstraint(Viewport viewport, Dimension constraintDimension, LinesDistanceConstraint linesDistanceConstraint) : base(viewport, constraintDimension, linesDistanceConstraint) { }
	}
}
