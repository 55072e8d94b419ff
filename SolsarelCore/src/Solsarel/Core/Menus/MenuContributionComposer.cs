/*
 * Apply registers a set's entry list under its Id before building anything. It then creates each
 * entry, resolves the entry's group through FindOrCreateGroup and FindMenu, and places it with
 * Insert. The shared composedOrders_ map tells contributed items, which carry an order, from fixed
 * ones, which carry none. Remove walks the recorded AppliedEntry list to undo exactly what Apply
 * did, so menu changes for contributions should go through these two methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core.Gui;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// Puts contribution sets into the main menu and takes them out again. Each contribution's
    /// entry is created on Apply and goes into the named group (created in order of GroupOrder
    /// after the fixed groups when missing), in order of EntryOrder after the fixed entries.
    /// Remove takes out and disposes what Apply created, and the groups it created once they are
    /// empty. Applying a set again replaces its earlier entries. A contributed Menu gets its panel
    /// state connected to the ToolbarPanelStateStore under the contribution's Id.
    /// </summary>
    public class MenuContributionComposer
    {
        /// <summary>
        /// Keyed by set Id ignoring case, so Ids differing only in case name the same set and
        /// applying one replaces the other.
        /// </summary>
        private readonly Dictionary<string, List<AppliedEntry>> applied_ =
            new Dictionary<string, List<AppliedEntry>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Order values of contributed entries and groups; anything absent counts as fixed and is
        /// never used as an insertion point by Insert.
        /// </summary>
        private readonly Dictionary<IMenuEntry, int> composedOrders_ = new Dictionary<IMenuEntry, int>();
        private readonly HashSet<MenuGroup> composedGroups_ = new HashSet<MenuGroup>();

        public MenuContributionComposer(MenuGroup mainMenu)
        {
            MainMenu = mainMenu ?? throw new ArgumentNullException(nameof(mainMenu));
        }

        public MenuGroup MainMenu { get; }

        /// <summary>
        /// Read at Apply time; when it is null, contributed menus get no panel connection, and none
        /// is made later.
        /// </summary>
        public IToolbarMenuPanelStateStore ToolbarPanelStateStore { get; set; }

        public void Apply(MenuContributionSet set)
        {
            if (set == null) { throw new ArgumentNullException(nameof(set)); }

            // Undoing the earlier application first is what makes a repeated Apply replace entries
            // rather than duplicate them.
            Remove(set.Id);
            var entries = new List<AppliedEntry>();
            // Registered before the loop, so if a factory throws midway, the entries placed so far
            // are still taken out by a later Remove.
            applied_[set.Id] = entries;

            // Sorting by group first means new groups appear in GroupOrder; pairs (2,1), (1,5),
            // (1,3) are applied as (1,3), (1,5), (2,1).
            foreach (var contribution in set.Contributions.OrderBy(x => x.GroupOrder).ThenBy(x => x.EntryOrder))
            {
                var entry = contribution.CreateEntry?.Invoke();
                if (entry == null)
                {
                    MenuDiagnostics.Log($"Contribution set={set.Id} id={contribution.Id} created no entry");
                    continue;
                }

                var group = FindOrCreateGroup(contribution);
                if (group == null)
                {
                    // The entry was never inserted, so it is disposed here; Remove never sees it.
                    MenuDiagnostics.Log($"Contribution set={set.Id} id={contribution.Id} menuPath='{contribution.MenuPath}' not found");
                    (entry as IDisposable)?.Dispose();
                    continue;
                }

                Insert(group, entry, contribution.EntryOrder);

                IDisposable panelConnection = null;
                if (entry is Menu menu && ToolbarPanelStateStore != null)
                {
                    // The store is given the contribution's Id, not the set's Id.
                    panelConnection = ToolbarPanelStateStore.Connect(contribution.Id, menu.ToolbarPanelState);
                }

                entries.Add(new AppliedEntry(group, entry, panelConnection));
                MenuDiagnostics.Log($"Contribution applied set={set.Id} id={contribution.Id} group={group.GroupName}");
            }
        }

        public void Remove(MenuContributionSet set)
        {
            if (set == null) { throw new ArgumentNullException(nameof(set)); }
            Remove(set.Id);
        }

        private void Remove(string setId)
        {
            if (!applied_.TryGetValue(setId, out var entries)) { return; }
            applied_.Remove(setId);

            foreach (var applied in entries)
            {
                applied.PanelConnection?.Dispose();
                applied.Group.RemoveMenuItem(applied.Entry);
                composedOrders_.Remove(applied.Entry);
                (applied.Entry as IDisposable)?.Dispose();

                // A contributed group stays while entries of any set remain in it; whichever
                // removal empties it takes it out, and fixed groups are never taken out.
                if (composedGroups_.Contains(applied.Group) && applied.Group.GroupEntries.Count == 0)
                {
                    RemoveGroup(MainMenu, applied.Group);
                    composedGroups_.Remove(applied.Group);
                    composedOrders_.Remove(applied.Group);
                }
            }

            MenuDiagnostics.Log($"Contribution set removed set={setId}");
        }

        private MenuGroup FindOrCreateGroup(MenuContribution contribution)
        {
            // Menu placement searches the target menu's own groups; any other placement searches
            // only the main menu's top-level groups.
            if (contribution.Placement == MenuPlacement.Menu)
            {
                var menu = FindMenu(contribution.MenuPath);
                if (menu == null) { return null; }

                var menuGroup = menu.Groups.Items.FirstOrDefault(x => SameName(x.GroupName, contribution.GroupName));
                if (menuGroup == null)
                {
                    menuGroup = new MenuGroup(contribution.GroupName) { Title = contribution.GroupTitle };
                    composedGroups_.Add(menuGroup);
                    // The group's order is recorded here, and AddMenuGroup appends the group at
                    // the end of the menu's groups.
                    composedOrders_[menuGroup] = contribution.GroupOrder;
                    menu.AddMenuGroup(menuGroup);
                }

                return menuGroup;
            }

            var group = MainMenu.GroupEntries.Items.OfType<MenuGroup>().FirstOrDefault(x => SameName(x.GroupName, contribution.GroupName));
            if (group == null)
            {
                group = new MenuGroup(contribution.GroupName) { Title = contribution.GroupTitle };
                composedGroups_.Add(group);
                Insert(MainMenu, group, contribution.GroupOrder);
            }

            return group;
        }

        /// <summary>
        /// Fixed entries stay first; composed ones follow in order.
        /// </summary>
        private void Insert(MenuGroup group, IMenuEntry entry, int order)
        {
            // Scans a snapshot for the first contributed item with a greater order, passing over
            // fixed items. With fixed F1, F2 and contributed C at 10, order 5 goes to index 2
            // before C, and order 10 goes to the end, so equal orders keep the order of
            // application.
            var items = group.GroupEntries.Items.ToList();
            int index = items.Count;
            for (int i = 0; i < items.Count; i++)
            {
                if (composedOrders_.TryGetValue(items[i], out var existing) && existing > order)
                {
                    index = i;
                    break;
                }
            }

            composedOrders_[entry] = order;
            group.InsertMenuItem(index, entry);
        }

        private Menu FindMenu(string menuPath)
        {
            if (string.IsNullOrWhiteSpace(menuPath)) { return null; }

            IEnumerable<IMenuEntry> candidates = MainMenu.GroupEntries.Items;
            Menu found = null;
            // Each '/'-separated name is trimmed and matched ignoring case. For "Tools/Probe", the
            // first Menu named Tools in the main menu's group tree is found, then Probe among the
            // groups of Tools.
            foreach (var name in menuPath.Split('/'))
            {
                found = Flatten(candidates).OfType<Menu>().FirstOrDefault(x => SameName(x.MenuName, name.Trim()));
                if (found == null) { return null; }
                candidates = found.Groups.Items;
            }

            return found;
        }

        /// <summary>
        /// Yields each entry before its children and descends into groups only, never into Menus,
        /// so FindMenu goes down one menu level per path segment.
        /// </summary>
        private static IEnumerable<IMenuEntry> Flatten(IEnumerable<IMenuEntry> entries)
        {
            foreach (var entry in entries)
            {
                yield return entry;
                if (entry is MenuGroup group)
                {
                    foreach (var child in Flatten(group.GroupEntries.Items)) { yield return child; }
                }
            }
        }

        private static void RemoveGroup(MenuGroup mainMenu, MenuGroup group)
        {
            // The group is tried at the top level first, then in each menu of the main menu's
            // group tree, stopping at the first menu that held it.
            if (mainMenu.RemoveMenuItem(group)) { return; }
            foreach (var menu in Flatten(mainMenu.GroupEntries.Items).OfType<Menu>())
            {
                if (menu.RemoveMenuGroup(group)) { return; }
            }
        }

        private static bool SameName(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private sealed class AppliedEntry
        {
            public AppliedEntry(MenuGroup group, IMenuEntry entry, IDisposable panelConnection)
            {
                Group = group;
                Entry = entry;
                PanelConnection = panelConnection;
            }

            public MenuGroup Group { get; }

            public IMenuEntry Entry { get; }

            public IDisposable PanelConnection { get; }
        }
    }
}
