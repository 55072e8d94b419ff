/*
 * Writes a tube cut nest through TubeCutNestSerializer and reads the file back with the plain JSON
 * serializer it wraps. Every nest and part value must survive except Path, which comes back null,
 * and the serializer must advertise the .jdrnest extension.
 */
using System.Collections.Generic;
using System.IO;
using Solsarel.Cnc.Cam.Wizards.Cutting;
using Solsarel.Core;
using Xunit;

namespace Solsarel.Tests.Cam
{
    public class TubeCutNestTests
    {
        [Fact]
        public void Nest_WrittenAsJdrnest_ReadsBackTheSame()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("nest-").FullName, "tubes.jdrnest");
            var json = new JsonObjectSerializer();
            var serializer = new TubeCutNestSerializer(json);
            serializer.Serialize(new TubeCutNest
            {
                Path = path, TubeDiameter = 50, PartSpacing = 2, LeadInLength = 1, OvercutLength = 0.5, CoolantDwellSeconds = 10,
                Parts = new List<TubePart> { new TubePart { Description = "leg", Length = 400, LengthCorrection = -0.2, Quantity = 4 } },
            });

            var back = json.Deserialize<TubeCutNest>(File.ReadAllText(path));

            Assert.Contains(".jdrnest", serializer.FileExtensionDescriptor.Extensions);
            // Path was set before writing but reads back null, so the file's own location is not
            // stored inside it.
            Assert.Equal((50d, 2d, 1d, 0.5d, 10d, (string)null), (back.TubeDiameter, back.PartSpacing, back.LeadInLength, back.OvercutLength, back.CoolantDwellSeconds, back.Path));
            Assert.Equal(("leg", 400d, -0.2, 4), (back.Parts[0].Description, back.Parts[0].Length, back.Parts[0].LengthCorrection, back.Parts[0].Quantity));
            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }
}
