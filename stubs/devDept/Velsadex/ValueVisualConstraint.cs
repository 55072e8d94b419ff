// Stand-in for the devDept library's visual constraint base (devDept.Velsadex.ValueVisualConstraint):
// a value constraint shown in a viewport by a dimension. Part 001's constraints derive from it.
using devDept.Geometry.ConstraintSolver;
using devDept.Velsadex.Entities;

namespace devDept.Velsadex
{
    public class ValueVisualConstraint
    {
        internal Viewport Viewport { get; }
        internal Dimension Dimension { get; }
        internal ValueConstraint Constraint { get; }

        public ValueVisualConstraint(Viewport viewport, Dimension constraintDimension, ValueConstraint constraint)
        {
            Viewport = viewport;
            Dimension = constraintDimension;
            Constraint = constraint;
        }
    }
}
