/*
 * Supplies menu contribution sets that the workspace manager applies while this view model's tab
 * is active.
 */
namespace Solsarel.Cnc.Workspaces
{
    using System.Collections.Generic;
    using Solsarel.Core.Menus;

    public interface IHasMenuContributions
    {
        IEnumerable<MenuContributionSet> MenuContributionSets { get; }
    }
}
