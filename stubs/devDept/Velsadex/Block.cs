// Stand-in for the devDept library's block (devDept.Velsadex.Block): named entities that block
// references place.
namespace devDept.Velsadex
{
    public class Block
    {
        public string Name { get; }
        public EntityList Entities { get; } = new EntityList();

        public Block(string name)
        {
            Name = name;
        }
    }
}
