/*
 * Tests the entity rules of the fixture's repository. Additions that collide with an existing
 * material or gas are refused with -1. A copy gets a new id and no longer matches its source.
 * Removing a consumable or material also reaches the groups and tables that use it.
 */
using System.Linq;
using Solsarel.Core.Unique;
using Solsarel.Tech.Plasma;
using Xunit;
using static Solsarel.Tests.TechPlasma.TechPlasmaFixture;

namespace Solsarel.Tests.TechPlasma
{
    public class PlasmaTechEntityTests
    {
        [Fact]
        public void CollisionIsRefusedAndCopiesAreMadeUnique()
        {
            var repo = CreateRepository();
            var material = repo.Materials.Entities.Items.Single();

            // The name differs from "Mild Steel" only in case and a doubled space, and the gas
            // differs from Oxygen's "O2" only in case, yet both are refused with -1.
            Assert.Equal(-1, repo.Materials.AddOrUpdate(new Material(-1, 1, "mild  steel", "X", new InMemoryUniqueEntityRepository<MaterialGauge>())));
            Assert.Equal(-1, repo.AssistGases.AddOrUpdate(new Gas(-1, 1, "Nitrogen", "o2")));

            var copy = repo.Materials.GetById(repo.Materials.AddCopy(material));
            Assert.NotEqual(material.Id, copy.Id);
            Assert.False(copy.IsUniqueMatch(material));
            // Equality holds with the same id and revision even though the name and abbreviation
            // are in another case and the gauge table is null.
            Assert.Equal(material, new Material(material.Id, material.Revision, "MILD STEEL", "ms", null));
        }

        [Fact]
        public void RemovedEntitiesLeaveTheTablesAndGroupsThatUsedThem()
        {
            var repo = CreateRepository();
            var nozzle = repo.Consumables.Entities.Items.Single(c => c.Name == "Nozzle");

            repo.Consumables.Remove(nozzle);
            Assert.Equal(new[] { "Shield" }, repo.ConsumableGroups.Entities.Items.Single().GroupMembers.Entities.Items.Select(c => c.Name));
            Assert.Equal(new[] { "Shield" }, repo.CutSettingTables.Entities.Items.Single().ConsumableGroups.Entities.Items.Single().GroupMembers.Entities.Items.Select(c => c.Name));

            // Both tables were built on this material, the only one, so removing it leaves no cut
            // table and no edge table.
            repo.Materials.Remove(repo.Materials.Entities.Items.Single());
            Assert.Equal(0, repo.CutSettingTables.Count);
            Assert.Equal(0, repo.ThcEdgeDetectSettingTables.Count);
        }
    }
}
