// Stand-in for the devDept library's STL reader (devDept.Velsadex.Translators.ReadSTL): reads a binary
// or ASCII STL file into one triangle mesh.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using devDept.Geometry;
using devDept.Velsadex.Entities;

namespace devDept.Velsadex.Translators
{
    public class ReadSTL
    {
        private readonly string fileName_;

        /// <summary>The entities read, after DoWork.</summary>
        public Entity[] Entities { get; private set; }

        public ReadSTL(string fileName)
        {
            fileName_ = fileName;
        }

        public void DoWork()
        {
            byte[] data = File.ReadAllBytes(fileName_);
            var triangles = new TriangleSet();
            if (IsBinary(data))
                ReadBinary(data, triangles);
            else
                ReadAscii(Encoding.ASCII.GetString(data), triangles);
            Entities = triangles.Triangles.Count == 0 ? Array.Empty<Entity>() : new Entity[] { new Mesh(triangles) };
        }

        /// <summary>A binary file is 84 bytes of header and count, then 50 bytes a triangle.</summary>
        private static bool IsBinary(byte[] data)
        {
            if (data.Length < 84)
                return false;
            uint count = BitConverter.ToUInt32(data, 80);
            return data.Length == 84 + 50L * count;
        }

        private static void ReadBinary(byte[] data, TriangleSet triangles)
        {
            uint count = BitConverter.ToUInt32(data, 80);
            for (int t = 0; t < count; t++)
            {
                // Each record: normal (3 floats), three vertices (3 floats each), 2 attribute bytes.
                int offset = 84 + 50 * t + 12;
                var corners = new int[3];
                for (int v = 0; v < 3; v++, offset += 12)
                    corners[v] = triangles.Add(new Point3D(BitConverter.ToSingle(data, offset), BitConverter.ToSingle(data, offset + 4), BitConverter.ToSingle(data, offset + 8)));
                triangles.AddTriangle(corners[0], corners[1], corners[2]);
            }
        }

        private static void ReadAscii(string text, TriangleSet triangles)
        {
            var corners = new List<int>();
            foreach (string rawLine in text.Split('\n'))
            {
                string[] words = rawLine.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 4 && words[0].Equals("vertex", StringComparison.OrdinalIgnoreCase))
                {
                    corners.Add(triangles.Add(new Point3D(Parse(words[1]), Parse(words[2]), Parse(words[3]))));
                }
                else if (words.Length >= 1 && words[0].Equals("endfacet", StringComparison.OrdinalIgnoreCase))
                {
                    if (corners.Count != 3)
                        throw new InvalidDataException("An STL facet must have three vertices.");
                    triangles.AddTriangle(corners[0], corners[1], corners[2]);
                    corners.Clear();
                }
            }
        }

        private static double Parse(string word) => double.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
