// Stand-in for the devDept library's sketch constraint solver (devDept.Geometry.ConstraintSolver):
// only the value constraints that part 001's visual constraints name. Solving is not stood in for.
namespace devDept.Geometry.ConstraintSolver
{
    /// <summary>A constraint that holds a dimension value (a length, radius, distance or angle).</summary>
    public abstract class ValueConstraint
    {
    }

    public class LengthConstraint : ValueConstraint { }

    public class RadiusConstraint : ValueConstraint { }

    public class AngleConstraint : ValueConstraint { }

    public class PointsDistanceConstraint : ValueConstraint { }

    public class LinesDistanceConstraint : ValueConstraint { }

    public class PointLineDistanceConstraint : ValueConstraint { }
}
