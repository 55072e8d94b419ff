/*
 * Bundles contributions under a required, non-blank Id for MenuContributionComposer, which applies
 * and removes them as one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// The contributions applied and removed together, known by their Id.
    /// </summary>
    public class MenuContributionSet
    {
        public MenuContributionSet(string id, IEnumerable<MenuContribution> contributions)
        {
            if (string.IsNullOrWhiteSpace(id)) { throw new ArgumentException("A contribution set needs an Id.", nameof(id)); }
            Id = id;
            // Null contributions give an empty set, and null items are dropped. The list is
            // copied, so later changes to the source sequence do not alter the set.
            Contributions = (contributions ?? Enumerable.Empty<MenuContribution>()).Where(x => x != null).ToList().AsReadOnly();
        }

        public string Id { get; }

        public IReadOnlyList<MenuContribution> Contributions { get; }
    }
}
