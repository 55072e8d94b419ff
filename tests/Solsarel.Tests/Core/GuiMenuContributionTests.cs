/*
 * Tests MenuContributionComposer. Applying a contribution set places groups in the main menu by
 * GroupOrder, reuses a group that already exists, sorts entries by EntryOrder and connects a
 * contributed Menu's panel state to a store. Remove takes out everything the set added, keeps
 * entries that were there before and disposes the panel connection. The second test checks that a
 * MenuGroupVm built over the same main menu adds and drops child view models as the composer
 * changes the model. All schedulers are immediate, so view models update synchronously.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Xunit;

namespace Solsarel.Tests.Core
{
    /// <summary>
    /// Contribution sets put into the main menu by the composer and taken out again, as the
    /// workspace manager does when the active tab changes.
    /// </summary>
    public class GuiMenuContributionTests
    {
        /// <summary>
        /// The handler is always enabled and does nothing; it exists only so NewFileMenuEntry items
        /// can be built.
        /// </summary>
        private sealed class NewHandler : ICommandHandler<NewFileCommand<string>>
        {
            public bool Enabled => true;
            public IObservable<bool> EnabledObs => Observable.Return(true);
            public void Execute(NewFileCommand<string> command) { }
        }

        /// <summary>
        /// Records the key passed to Connect and sets Disposed when the returned subscription is
        /// disposed, so the test can see that Remove releases the panel state.
        /// </summary>
        private sealed class PanelStore : IToolbarMenuPanelStateStore
        {
            public string ConnectedKey;
            public bool Disposed;

            public IDisposable Connect(string key, ToolbarMenuPanelStateVm state)
            {
                ConnectedKey = key;
                return Disposable.Create(() => Disposed = true);
            }
        }

        /// <summary>
        /// Builds a toolbar contribution whose group title is the same as its group name.
        /// </summary>
        private static MenuContribution Entry(string id, string group, int groupOrder, int entryOrder, Func<IMenuEntry> create) =>
            new MenuContribution
            {
                Id = id, Placement = MenuPlacement.Toolbar, GroupName = group, GroupTitle = group,
                GroupOrder = groupOrder, EntryOrder = entryOrder, CreateEntry = create,
            };

        [Fact]
        public void SetIsComposedInOrderAndRemovedAgain()
        {
            var fileGroup = new MenuGroup("FILE");
            // This entry is added before the composer runs, so after Remove it must be the only
            // entry left in FILE.
            var fixedEntry = new NewFileMenuEntry<string>(new NewHandler()) { Title = "fixed" };
            fileGroup.AddMenuItem(fixedEntry);
            var mainMenu = new MenuGroup("MAIN_MENU");
            mainMenu.AddMenuItem(fileGroup);
            var store = new PanelStore();
            var composer = new MenuContributionComposer(mainMenu) { ToolbarPanelStateStore = store };

            var set = new MenuContributionSet("machine", new[]
            {
                Entry("b", "MACHINE", 20, 20, () => new NewFileMenuEntry<string>(new NewHandler()) { Title = "second" }),
                Entry("a", "MACHINE", 20, 10, () => new NewFileMenuEntry<string>(new NewHandler()) { Title = "first" }),
                Entry("panel", "PANELS", 10, 10, () => new Menu { Title = "panel" }),
                Entry("file", "FILE", 0, 10, () => new NewFileMenuEntry<string>(new NewHandler()) { Title = "added" }),
            });

            // Expected result: the existing FILE group (order 0) is reused, followed by PANELS
            // (10) and MACHINE (20), and entry "a" (10) comes before "b" (20) even though the
            // array lists "b" first.
            composer.Apply(set);

            var groups = mainMenu.GroupEntries.Items.OfType<MenuGroup>().Select(x => x.GroupName).ToArray();
            Assert.Equal(new[] { "FILE", "PANELS", "MACHINE" }, groups);
            var machine = mainMenu.GroupEntries.Items.OfType<MenuGroup>().Single(x => x.GroupName == "MACHINE");
            Assert.Equal(new[] { "first", "second" }, machine.GroupEntries.Items.Select(x => x.Title));
            Assert.Equal(new[] { "fixed", "added" }, fileGroup.GroupEntries.Items.Select(x => x.Title));
            // The Menu contribution's panel state is connected to the store under the key "panel".
            Assert.Equal("panel", store.ConnectedKey);

            // Applying the same set again replaces its entries rather than doubling them.
            composer.Apply(set);
            machine = mainMenu.GroupEntries.Items.OfType<MenuGroup>().Single(x => x.GroupName == "MACHINE");
            // Each group still holds two entries after the set is applied a second time.
            Assert.Equal(2, machine.GroupEntries.Count);
            Assert.Equal(2, fileGroup.GroupEntries.Count);

            composer.Remove(set);
            // The groups created by the set are removed; FILE stays because it was there before.
            Assert.Equal(new[] { "FILE" }, mainMenu.GroupEntries.Items.OfType<MenuGroup>().Select(x => x.GroupName));
            Assert.Equal(new IMenuEntry[] { fixedEntry }, fileGroup.GroupEntries.Items);
            // Removal disposes the connection that the store returned.
            Assert.True(store.Disposed);
        }

        [Fact]
        public void MenuViewModelsFollowTheComposedMenu()
        {
            var schedulers = new ImmediateTestSchedulers();
            var mainMenu = new MenuGroup("MAIN_MENU");
            var composer = new MenuContributionComposer(mainMenu);
            // The view model mirrors mainMenu's entries, creating child view models through the
            // factory.
            var mainVm = new MenuGroupVm(schedulers, new Solsarel.Core.Translation.NoTranslationTranslator(), mainMenu, new MenuEntryVmFactory());

            var menu = new Menu { Title = "Tools", Enabled = true };
            var group = new MenuGroup("TOOLS");
            group.AddMenuItem(new NewFileMenuEntry<string>(new NewHandler()) { Title = "new" });
            menu.AddMenuGroup(group);
            // A single contribution whose entry is a whole Menu containing its own group and
            // command.
            var set = new MenuContributionSet("tools", new[] { Entry("tools", "TOOLBAR", 0, 0, () => menu) });

            composer.Apply(set);
            // The expected view models are three levels deep: a toolbar group view model, a Menu
            // view model and a command view model.
            var toolbarVm = Assert.IsType<MenuGroupVm>(Assert.Single(mainVm.MenuItems));
            var menuVm = Assert.IsType<MenuVm>(Assert.Single(toolbarVm.MenuItems));
            var commandVm = Assert.IsType<MenuSubCommandVm>(Assert.Single(Assert.Single(menuVm.MenuGroups).MenuItems));
            Assert.Equal("new", commandVm.Title);

            composer.Remove(set);
            // Once the set is removed, the main menu view model has no items left.
            Assert.Empty(mainVm.MenuItems);
        }

        /// <summary>
        /// The same immediate scheduler set as the other test classes, written with full type names
        /// because this file imports neither namespace.
        /// </summary>
        private sealed class ImmediateTestSchedulers : Solsarel.Core.Reactive.ISchedulerProvider
        {
            public System.Reactive.Concurrency.IScheduler Dispatcher => System.Reactive.Concurrency.ImmediateScheduler.Instance;
            public System.Reactive.Concurrency.IScheduler Immediate => System.Reactive.Concurrency.ImmediateScheduler.Instance;
            public System.Reactive.Concurrency.IScheduler Default => System.Reactive.Concurrency.ImmediateScheduler.Instance;
        }
    }
}
