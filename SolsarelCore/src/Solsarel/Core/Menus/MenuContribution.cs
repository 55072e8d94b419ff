using System;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// One entry a workspace adds to the menus while it is active: where it goes (placement, menu
    /// path, group), the group's title and order, the entry's order in the group, and the factory
    /// of the entry.
    /// </summary>
    public class MenuContribution
    {
        public string Id { get; set; }

        public MenuPlacement Placement { get; set; }

        /// <summary>
        /// For <see cref="MenuPlacement.Menu"/>: the MenuName of the menu, or several separated
        /// by '/' for a menu inside another.
        /// </summary>
        public string MenuPath { get; set; }

        public string GroupName { get; set; }

        public string GroupTitle { get; set; }

        public int GroupOrder { get; set; }

        public int EntryOrder { get; set; }

        public Func<IMenuEntry> CreateEntry { get; set; }
    }
}
