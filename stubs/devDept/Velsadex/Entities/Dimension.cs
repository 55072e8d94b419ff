// Stand-in for the devDept library's dimension entity base (devDept.Velsadex.Entities.Dimension),
// named by part 001's visual constraints. The concrete dimensions are not stood in for.
namespace devDept.Velsadex.Entities
{
    public abstract class Dimension : Entity
    {
    }
}
