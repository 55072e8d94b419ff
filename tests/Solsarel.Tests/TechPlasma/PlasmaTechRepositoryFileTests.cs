/*
 * Saves the fixture repository with PlasmaTechRepositorySerializer and loads it back through
 * PlasmaTechRepositoryFactory. It checks the counts and that references point at the loaded
 * repository's own instances. It also checks how the JSON reader treats the header: a version
 * above 3.0 or an unknown TypeString throws, and the legacy namespace at version 1.0 fills
 * Description from top-level fields. Version 3.0 swirl rings, recognised by part number, are
 * renamed, and a new consumable takes the place of one in its group.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Solsarel.Tech.Plasma;
using Xunit;
using static Solsarel.Tests.TechPlasma.TechPlasmaFixture;

namespace Solsarel.Tests.TechPlasma
{
    public class PlasmaTechRepositoryFileTests
    {
        [Fact]
        public void SavedRepositoryLoadsWithEveryEntityAndItsLinks()
        {
            // A fresh temporary folder per run keeps tests from sharing a file, and repo.Path is
            // where Serialize writes.
            var path = Path.Combine(NewTempDir(), "hpr.jdptr");
            var repo = CreateRepository();
            repo.Path = path;
            new PlasmaTechRepositorySerializer(Serializer).Serialize(repo);

            var loaded = new PlasmaTechRepositoryFactory(Units, Serializer).Create(path);

            Assert.Equal("HPR", loaded.Description.Name);
            // Expected order is consumables, materials, gases, processes and groups: the fixture's
            // 2 parts, 1 material, O2 and Air, 1 process and 1 group.
            Assert.Equal(new[] { 2, 1, 2, 1, 1 }, new[] { loaded.Consumables.Count, loaded.Materials.Count, loaded.AssistGases.Count, loaded.PlasmaProcesses.Count, loaded.ConsumableGroups.Count });
            var table = loaded.CutSettingTables.Entities.Items.Single();
            // Assert.Same rather than Equal: the table must refer to the material instance the
            // loaded repository holds, not a separate equal object.
            Assert.Same(loaded.Materials.Entities.Items.Single(), table.Material);
            Assert.Same(loaded.LengthUnits.Entities.Items.Single(u => u.Abbreviation == "in"), table.LengthUnit);
            Assert.Equal("Air", table.ShieldGas.Name);
            // Sorted because member order is not what is checked, only that both members came
            // back.
            Assert.Equal(new[] { "Nozzle", "Shield" }, table.ConsumableGroups.Entities.Items.Single().GroupMembers.Entities.Items.Select(c => c.Name).OrderBy(n => n));
            // Settings compare by value with the saved ones, so all three cut settings survive the
            // round trip.
            Assert.Equal(repo.CutSettingTables.Entities.Items.Single().CutSettings.Entities.Items, table.CutSettings.Entities.Items);
            Assert.Equal("1/4", table.Material.GaugeTable.Entities.Items.Single().Name);
            var edges = loaded.ThcEdgeDetectSettingTables.Entities.Items.Single();
            // The edge table and the cut table share one group instance after loading.
            Assert.Same(table.ConsumableGroups.Entities.Items.Single(), edges.ConsumableGroup);
            Assert.Equal(250, edges.EdgeDetectSettings.Entities.Items.Single().PositiveSlope);
        }

        [Theory]
        [InlineData("Solsarel.Tech.Plasma.PlasmaTechRepository", 3.1)]
        [InlineData("Solsarel.Tech.Plasma.Other", 3.0)]
        public void NewerVersionOrOtherTypeIsRefused(string typeString, double version)
        {
            // InvariantCulture keeps "3.1" with a dot; under a culture with a decimal comma the
            // number would break the JSON.
            var json = $"{{\"TypeString\":\"{typeString}\",\"Version\":{version.ToString(System.Globalization.CultureInfo.InvariantCulture)}}}";
            Assert.Throws<JsonSerializationException>(() => Serializer.Deserialize<PlasmaTechRepository>(json));
        }

        [Fact]
        public void LegacyTypeNameLoadsItsVersionOneDescription()
        {
            // In this version-1 form Name and Manufacturer sit at the top level, beside
            // TypeString, and loading moves them into Description.
            var json = "{\"TypeString\":\"Solsarel.Cnc.Plasma.PlasmaTechRepository\",\"Version\":1.0,\"Name\":\"Old\",\"Manufacturer\":\"M\"}";
            var repo = Serializer.Deserialize<PlasmaTechRepository>(json);
            Assert.Equal("Old", repo.Description.Name);
            Assert.Equal("M", repo.Description.Manufacturer);
        }

        [Fact]
        public void HyperthermSwirlRingsAreMigrated()
        {
            // Consumable 1 is in no group, but it is still renamed. Group 130A holds 220930 and
            // the nozzle 220931, and after loading it holds the nozzle and a new 220947.
            var json = @"{""TypeString"":""Solsarel.Tech.Plasma.PlasmaTechRepository"",""Version"":3.0,
                ""Description"":{""Id"":1,""Name"":""HT"",""Manufacturer"":""Hypertherm""},
                ""Consumables"":[
                  {""Id"":1,""Revision"":1,""Name"":""Old name"",""Manufacturer"":""Hypertherm"",""PartType"":""Swirl Ring"",""PartNumber"":""220857""},
                  {""Id"":2,""Revision"":1,""Name"":""Swirl 130A"",""Manufacturer"":""Hypertherm"",""PartType"":""Swirl Ring"",""PartNumber"":""220930""},
                  {""Id"":3,""Revision"":1,""Name"":""Nozzle"",""Manufacturer"":""Hypertherm"",""PartType"":""Nozzle"",""PartNumber"":""220931""}],
                ""ConsumableGroups"":[{""Id"":1,""Revision"":1,""Name"":""130A"",""GroupMembers"":[{""Id"":2},{""Id"":3}]}]}";

            var repo = Serializer.Deserialize<PlasmaTechRepository>(json);

            // The stored name "Old name" is replaced, so the rename goes by part number, not by
            // the name.
            Assert.Equal("Swirl Ring 10-85A", repo.Consumables.GetById(1).Name);
            var fineCut = repo.Consumables.Entities.Items.Single(c => c.PartNumber == "220947");
            Assert.Equal("FineCut Swirl Ring", fineCut.Name);
            Assert.Equal(new[] { "220931", "220947" }, repo.ConsumableGroups.GetById(1).GroupMembers.Entities.Items.Select(c => c.PartNumber).OrderBy(n => n));
        }
    }
}
