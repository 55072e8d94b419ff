// Stand-in for the devDept library's name-keyed collections of blocks, layers and materials
// (devDept.Velsadex), with the layer and material attributes the colour rules read.
using System.Collections.ObjectModel;
using System.Drawing;

namespace devDept.Velsadex
{
    public class BlockKeyedCollection : KeyedCollection<string, Block>
    {
        protected override string GetKeyForItem(Block item) => item.Name;
    }

    public class Layer
    {
        public string Name { get; }
        public Color Color { get; set; }

        public Layer(string name, Color color)
        {
            Name = name;
            Color = color;
        }
    }

    public class LayerKeyedCollection : KeyedCollection<string, Layer>
    {
        protected override string GetKeyForItem(Layer item) => item.Name;
    }

    public class Material
    {
        public string Name { get; }
        public Color Diffuse { get; set; }

        public Material(string name, Color diffuse)
        {
            Name = name;
            Diffuse = diffuse;
        }
    }

    public class MaterialKeyedCollection : KeyedCollection<string, Material>
    {
        protected override string GetKeyForItem(Material item) => item.Name;
    }
}
