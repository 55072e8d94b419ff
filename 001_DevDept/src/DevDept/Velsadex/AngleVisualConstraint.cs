/*
 * Pairs an angle constraint with its on-screen dimension, adding nothing to the behavior inherited
 * from ValueVisualConstraint.
 */
using devDept.Graphics;
using devDept.Geometry;
using devDept.Velsadex.Entities;
using devDept.Velsadex.Translators;
using devDept.Geometry.ConstraintSolver;

namespace devDept.Velsadex
{
	public class AngleVisualConstraint : ValueVisualConstraint
	{
		/// <summary>
		/// All three arguments pass unchanged to the base constructor; the empty body adds no
		/// checks.
		/// </summary>
		public AngleVisualConstraint(Viewport viewport, Dimension constraintDimension, AngleConstraint angleConstraint) : base(viewport, constraintDimension, angleConstraint)
		{
		}
	}
}
