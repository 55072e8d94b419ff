/*
 * Tests that switching the active tab of a MultipleWorkspaceManagerVm swaps which workspace's own
 * menu entry and contributed toolbar group appear in a shared main menu. Each fake Workspace
 * carries one fixed MenuGroup entry and one contribution set, all named after the workspace, so
 * the flattened, sorted list of group names shows whose menus are present. The manager, the menu
 * scope and the contribution composer share one main menu, and every scheduler runs work inline,
 * so the assertions see results synchronously.
 */
namespace Solsarel.Tests.Cnc
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Concurrency;
    using Solsarel.Cnc.Workspaces;
    using Solsarel.Core.Gui;
    using Solsarel.Core.Menus;
    using Solsarel.Core.Reactive;
    using Solsarel.Core.Translation;
    using Xunit;

    public class MultipleWorkspaceManagerVmTests
    {
        /// <summary>
        /// Every scheduler is the immediate one, so reactive work inside the view models runs on
        /// the calling thread and the test needs no waiting.
        /// </summary>
        private sealed class ImmediateSchedulers : ISchedulerProvider
        {
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler Immediate => ImmediateScheduler.Instance;
            public IScheduler Default => ImmediateScheduler.Instance;
        }

        /// <summary>A workspace with one own menu entry and one contribution set, as Mint's workspaces have.</summary>
        private sealed class Workspace : VmBase, IHasMenuEntries, IHasMenuContributions
        {
            public Workspace(string name) : base(new ImmediateSchedulers(), new NoTranslationTranslator())
            {
                Title = name;
                Entry = new MenuGroup(name + "-entry");
                // The contribution puts a toolbar group named "<name>-group" into the menu,
                // holding a MenuGroup named "<name>-contributed", so each workspace adds two names
                // besides its own entry.
                MenuContributionSets = new[]
                {
                    new MenuContributionSet(name + "-set", new[]
                    {
                        new MenuContribution { Id = name, Placement = MenuPlacement.Toolbar, GroupName = name + "-group", CreateEntry = () => new MenuGroup(name + "-contributed") },
                    }),
                };
            }

            public MenuGroup Entry { get; }

            public IEnumerable<MenuContributionSet> MenuContributionSets { get; }

            /// <summary>
            /// A new one-element array is built on each call, but it always wraps the same Entry
            /// instance, so RemoveMenuEntries can find the group that AppendMenuEntries added.
            /// </summary>
            public void AppendMenuEntries(WorkspaceMenuScope menuScope) => menuScope.MainMenu.AppendMenuEntries(new[] { Entry });

            public void RemoveMenuEntries(WorkspaceMenuScope menuScope) => menuScope.MainMenu.RemoveMenuEntries(new[] { Entry });
        }

        /// <summary>
        /// Collects each top-level MenuGroup name followed by the names of MenuGroups directly
        /// inside it, then sorts them; for the first workspace this gives "first-entry",
        /// "first-group" and, inside the group, "first-contributed". Entries that are not
        /// MenuGroups are skipped.
        /// </summary>
        private static string[] MenuNames(MenuGroup mainMenu) =>
            mainMenu.GroupEntries.Items.OfType<MenuGroup>()
                .SelectMany(g => new[] { g.GroupName }.Concat(g.GroupEntries.Items.OfType<MenuGroup>().Select(x => x.GroupName)))
                .OrderBy(x => x).ToArray();

        [Fact]
        public void SelectingAnotherTabReplacesItsMenuEntriesAndContributions()
        {
            var mainMenu = new MenuGroup("main");
            var scope = new WorkspaceMenuScope { MainMenu = mainMenu, MenuContributionComposer = new MenuContributionComposer(mainMenu) };
            var manager = new MultipleWorkspaceManagerVm(new ImmediateSchedulers(), new NoTranslationTranslator(), scope);
            var first = new Workspace("first");
            var second = new Workspace("second");
            manager.AddWorkspaceVm(first, "icon-first");
            manager.AddWorkspaceVm(second, "icon-second");

            // The menu entry selects its workspace through the manager; afterwards only the first
            // workspace's three names may be in the menu.
            new WorkspaceMenuEntry(manager) { Workspace = first }.Execute();
            Assert.Same(first, manager.ActiveTabVm.ViewModel);
            Assert.Equal(new[] { "first-contributed", "first-entry", "first-group" }, MenuNames(mainMenu));

            new WorkspaceMenuEntry(manager) { Workspace = second }.Execute();
            Assert.Equal(new[] { "second-contributed", "second-entry", "second-group" }, MenuNames(mainMenu));

            // A workspace that is no tab leaves the active one and its menus as they are.
            manager.Execute(new SelectWorkspaceCommand(new Workspace("stranger")));
            Assert.Same(second, manager.ActiveTabVm.ViewModel);
            Assert.Equal(new[] { "second-contributed", "second-entry", "second-group" }, MenuNames(mainMenu));

            // With no Workspace set, executing the entry is expected to throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new WorkspaceMenuEntry(manager).Execute());
        }
    }
}
