using devDept.Velsadex.Entities;
using devDept.Geometry.ConstraintSolver;


namespace devDept.Velsadex
{
	/// <summary>
	/// Constraint that uses a dimension to display a diameter.
	/// </summary>
	public class DiameterVisualConstraint : ValueVisualConstraint
	{
		/// <summary>
		/// Takes a RadiusConstraint, not a diameter value; all setup is passed unchanged to
		/// ValueVisualConstraint.
		/// </summary>
		public DiameterVisualConstraint(Viewport viewport, Dimension constraintDimension, RadiusConstraint radiusConstraintConstrain) : base(viewport, constraintDimension, radiusConstraintConstrain)
		{
			
		}
	}
}
