/*
 * Passes a viewport, a Dimension and a LengthConstraint straight to the ValueVisualConstraint
 * base, adding no members or logic of its own.
 */
using devDept.Velsadex.Entities;
using devDept.Geometry.ConstraintSolver;


namespace devDept.Velsadex
{
	public class LengthVisualConstraint : ValueVisualConstraint
	{
		public LengthVisualConstraint(Viewport viewport, Dimension constraintDimension, LengthConstraint lengthConstraintConstrain) : base(viewport, constraintDimension, lengthConstraintConstrain) { }
	}
}
