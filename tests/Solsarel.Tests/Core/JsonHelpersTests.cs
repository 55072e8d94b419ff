/*
 * Writes JSON through the writer helpers, parses it with JObject, and reads it back through the
 * reading helpers; absent, null or wrongly typed values fall back to the default the caller
 * passes.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Xunit;

namespace Solsarel.Tests.Core
{
    public class JsonHelpersTests
    {
        private sealed class Sample
        {
            public string Name { get; set; }
        }

        [Fact]
        public void WrittenPropertiesReadBackWithTheTypeMarker()
        {
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                writer.WriteStartObject();
                // The marker stores the full name of the object's type, which ReadTypeProperty
                // returns below.
                writer.WriteTypeProperty(new Sample());
                writer.WriteProperty("Count", 3);
                writer.WriteArray("Names", new[] { "a", "b" });
                writer.WriteEndObject();
            }

            var obj = JObject.Parse(text.ToString());

            Assert.Equal(typeof(Sample).FullName, obj.ReadTypeProperty());
            Assert.Equal(3, obj.ReadProperty("Count", 0));
            Assert.Equal(new[] { "a", "b" }, obj.ReadList<string>("Names"));
        }

        [Fact]
        public void MissingOrMistypedPropertiesGiveTheDefault()
        {
            // "Count" holds a string where an int is asked for, and "Empty" holds JSON null, so
            // both reads fall back to their defaults.
            var obj = JObject.Parse("{ \"Count\": \"many\", \"Empty\": null }");

            Assert.Equal(7, obj.ReadProperty("Count", 7));
            Assert.Equal(7, obj.ReadProperty("Absent", 7));
            Assert.Equal("x", obj.ReadProperty("Empty", "x"));
            // An absent list reads as an empty list, not null.
            Assert.Empty(obj.ReadList<int>("Absent"));
            // An object without the marker gives null.
            Assert.Null(JObject.Parse("{}").ReadTypeProperty());
        }
    }
}
