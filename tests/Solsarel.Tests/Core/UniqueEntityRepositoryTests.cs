/*
 * Exercises an in-memory repository that keys entities by Id and also keeps abbreviations unique.
 * An add without a real Id receives the next Id, counting from 1, and an add with an existing Id
 * replaces that entry. An entity claiming another entry's abbreviation is refused with -1. Copies
 * receive a new Id and an abbreviation with an index suffix.
 */
using System.Linq;
using Solsarel.Core.Unique;
using Solsarel.Core.Units;
using Xunit;

namespace Solsarel.Tests.Core
{
    public class UniqueEntityRepositoryTests
    {
        [Fact]
        public void AddReplaceAndCollision()
        {
            var repo = new InMemoryUniqueEntityRepository<UnitDetail>();
            int changes = 0;
            // Counts change events, which shows that refused adds raise none.
            repo.EntitiesChanged += (s, e) => changes++;

            // Ids -1 and 0 both ask for a new Id, so the two units get 1 and 2.
            int inch = repo.AddOrUpdate(new UnitDetail(-1, 0, "Inch", "in", UnitDetailType.Linear, 25.4));
            int mm = repo.AddOrUpdate(new UnitDetail(0, 0, "Millimeter", "mm", UnitDetailType.Linear, 1));
            Assert.Equal(new[] { 1, 2 }, new[] { inch, mm });

            // Same Id replaces the entry in place.
            Assert.Equal(inch, repo.AddOrUpdate(new UnitDetail(inch, 1, "Inches", "in", UnitDetailType.Linear, 25.4)));
            Assert.Equal(2, repo.Count);
            Assert.Equal("Inches", repo.GetById(inch).Name);

            // Another Id under a taken abbreviation is refused and changes nothing.
            Assert.Equal(-1, repo.AddOrUpdate(new UnitDetail(9, 0, "Other", " MM ", UnitDetailType.Linear, 1)));
            // Even the existing inch Id is refused when its new abbreviation belongs to the other
            // entry.
            Assert.Equal(-1, repo.AddOrUpdate(new UnitDetail(inch, 2, "Inch", "mm", UnitDetailType.Linear, 25.4)));
            Assert.Equal(2, repo.Count);
            // Three events: the two adds and the replacement.
            Assert.Equal(3, changes);
        }

        [Fact]
        public void CopiesGetANewIdAndAUniqueName()
        {
            var repo = new InMemoryUniqueEntityRepository<UnitDetail>();
            var inch = repo.GetById(repo.AddOrUpdate(new UnitDetail(-1, 0, "Inch", "in", UnitDetailType.Linear, 25.4)));

            var first = repo.GetById(repo.AddCopy(inch));
            var second = repo.GetById(repo.AddCopy(inch));

            // The original keeps its abbreviation, and the copies follow as "(1)" and "(2)".
            Assert.Equal(new[] { "in", "in (1)", "in (2)" }, repo.Entities.Items.Select(u => u.Abbreviation));
            Assert.Equal(new[] { 2, 3 }, new[] { first.Id, second.Id });
            Assert.True(repo.RemoveById(first.Id));
            // Removing an entity that is already gone returns false.
            Assert.False(repo.Remove(first));
            Assert.Equal(2, repo.Count);
        }
    }
}
