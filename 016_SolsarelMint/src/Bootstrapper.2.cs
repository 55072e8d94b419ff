/*
 * Chooses the starting workspace tab, switches on menu diagnostics, builds the global toolbar
 * menus and logs the resulting menu model, all sharing the partial class's rootScope_ and log_.
 * CreateGlobalMenus puts a File toolbar group, and a machine-health group when that provider
 * resolves, into a new MAIN_MENU group. It then wraps that group in a MenuContributionComposer,
 * stores the common machine-control contributions on GlobalMenus, and finally calls
 * LogCommonToolbarMenuModel to record them. LogToolbarMenuEntry dumps a menu tree recursively, and
 * SelectInitialWorkspace walks a chain of fallbacks to pick an active tab.
 */
using System;
using System.Linq;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Workspaces;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Menus;
using Solsarel.Mint.Scopes;
using Solsarel.Mint.Settings;
using Solsarel.Mint.Workspaces.Status;

namespace Solsarel.Mint
{
    /// <summary>
    /// This is the application's bootstrapper. It is responsible for building
    /// the required dependencies for the application.
    /// </summary>
    public partial class Bootstrapper
    {
        /// <summary>
        /// Picks a tab only when none is active, trying three sources in turn: the configured type
        /// name, then the first IDefaultWorkspace view model, then the first tab. cultureSettings
        /// may be null, but workspaceVmManager may not.
        /// </summary>
        private static void SelectInitialWorkspace(
            MultipleWorkspaceManagerVm workspaceVmManager,
            CultureSettings cultureSettings
        )
        {
            if (workspaceVmManager == null)
            {
                throw new ArgumentNullException(nameof(workspaceVmManager));
            }

            // An existing selection is kept, so the fallbacks below run only when no tab is active
            // yet.
            if (workspaceVmManager.ActiveTabVm != null)
            {
                return;
            }

            var initialTab = default(TabVm);
            // A null cultureSettings, or a null or blank setting, skips the name match and goes
            // straight to the IDefaultWorkspace fallback.
            var defaultWorkspaceType = cultureSettings?.DefaultWorkspaceType;
            if (!string.IsNullOrWhiteSpace(defaultWorkspaceType))
            {
                // Matches on the view model's full type name, ignoring case, so the setting must
                // hold a namespace-qualified name, for example
                // "Solsarel.Mint.Workspaces.Status.MachineStatusWorkspaceVm". Null tabs or view
                // models never match.
                initialTab = workspaceVmManager.TabVms.Items.FirstOrDefault(x =>
                    string.Equals(
                        x?.ViewModel?.GetType().FullName,
                        defaultWorkspaceType,
                        StringComparison.OrdinalIgnoreCase
                    )
                );
            }

            if (initialTab == null)
            {
                // Used when no setting was given or no tab's view model matched its type name.
                initialTab = workspaceVmManager.TabVms.Items.FirstOrDefault(x =>
                    x?.ViewModel is IDefaultWorkspace
                );
            }

            if (initialTab == null)
            {
                // Last resort; with an empty tab list this is still null.
                initialTab = workspaceVmManager.TabVms.Items.FirstOrDefault();
            }

            // With no tabs at all nothing is assigned and ActiveTabVm stays null.
            if (initialTab != null)
            {
                workspaceVmManager.ActiveTabVm = initialTab;
            }
        }

        /// <summary>
        /// MenuDiagnostics is static, so this switches diagnostics on for every menu, and their
        /// messages go to the debug log tagged with a "[MenuDiagnostics]" prefix.
        /// </summary>
        private static void ConfigureMenuDiagnostics()
        {
            MenuDiagnostics.Enabled = true;
            MenuDiagnostics.Write = message => log_.Debug("[MenuDiagnostics] {Message}", message);
            log_.Information("Menu diagnostics enabled");
        }

        private void LogCommonToolbarMenuModel()
        {
            // The null-conditional chain means a missing root scope, GlobalMenus or contribution
            // set only produces a warning rather than an exception.
            var set = rootScope_?.GlobalMenus?.CommonMachineControlMenuContributions;
            if (set == null)
            {
                log_.Warning("ToolbarMenuModel contribution set is unavailable");
                return;
            }

            log_.Information(
                "ToolbarMenuModel contributionSet={ContributionSet} contributionCount={Count}",
                set.Id,
                set.Contributions.Count
            );

            // One log line per contribution, indexed in list order, so the index matches the
            // contribution's position in the set.
            for (var i = 0; i < set.Contributions.Count; i++)
            {
                var c = set.Contributions[i];
                log_.Information(
                    "ToolbarMenuModel contribution[{Index}] id={Id} placement={Placement} menuPath='{MenuPath}' group='{GroupName}' groupTitle='{GroupTitle}' groupOrder={GroupOrder} entryOrder={EntryOrder}",
                    i,
                    c.Id,
                    c.Placement,
                    c.MenuPath,
                    c.GroupName,
                    c.GroupTitle,
                    c.GroupOrder,
                    c.EntryOrder
                );
            }
        }

        /// <summary>
        /// Logs the entry and then recurses into its children, extending path with ".group[i]" or
        /// ".menuGroup[i]"; for example, a start path "main" can become
        /// "main.menuGroup[0].group[1]". Null entries are logged as "&lt;null&gt;" and not
        /// descended into.
        /// </summary>
        private void LogToolbarMenuEntry(IMenuEntry entry, string path, int depth)
        {
            if (entry == null)
            {
                log_.Information("ToolbarMenuModel depth={Depth} path={Path} type=<null>", depth, path);
                return;
            }

            log_.Information(
                "ToolbarMenuModel depth={Depth} path={Path} type={EntryType} title='{Title}' icon='{Icon}' enabled={Enabled}",
                depth,
                path,
                entry.GetType().FullName,
                entry.Title,
                entry.IconKey,
                entry.Enabled
            );

            // Entries at depth 5 are still logged but their children are not, which bounds the
            // recursion on deep or cyclic trees.
            if (depth >= 5)
            {
                return;
            }

            // Only MenuGroup and Menu are walked further; any other entry type is treated as a
            // leaf.
            switch (entry)
            {
                case MenuGroup group:
                    // Copies the children into a list so the count and indexing work on one fixed
                    // snapshot.
                    var groupChildren = group.GroupEntries.Items.ToList();
                    log_.Information(
                        "ToolbarMenuModel group path={Path} groupName={GroupName} childCount={ChildCount}",
                        path,
                        group.GroupName,
                        groupChildren.Count
                    );
                    for (var i = 0; i < groupChildren.Count; i++)
                    {
                        LogToolbarMenuEntry(groupChildren[i], $"{path}.group[{i}]", depth + 1);
                    }

                    break;

                case Menu menu:
                    var menuGroups = menu.Groups.Items.ToList();
                    log_.Information(
                        "ToolbarMenuModel menu path={Path} menuName={MenuName} groupCount={GroupCount}",
                        path,
                        menu.MenuName,
                        menuGroups.Count
                    );
                    for (var i = 0; i < menuGroups.Count; i++)
                    {
                        LogToolbarMenuEntry(menuGroups[i], $"{path}.menuGroup[{i}]", depth + 1);
                    }

                    break;
            }
        }

        /// <summary>
        /// Dereferences rootScope_, its scopes and GlobalMenus directly, so they must already exist
        /// before this runs.
        /// </summary>
        private void CreateGlobalMenus()
        {
            var localServiceScope = rootScope_.LocalServiceScope;
            var halService = rootScope_.RemoteServiceScope.HalService;

            var fileMenu = new Menu
            {
                Tooltip = "File",
                Title = "File",
                IconKey = "File",
                MenuName = "FILE_MENU",
                Enabled = true,
            };

            var fileMenuGroup1 = new MenuGroup("FILE_MENU");
            fileMenu.AddMenuGroup(fileMenuGroup1);
            fileMenuGroup1.AddMenuItem(
                new ImportNgcMenuEntry(localServiceScope.GetScopeObject<ICommandHandler<NgcOpenFileCommand>>())
            );

            // The File menu is not placed in MainMenu directly; it sits inside a toolbar group
            // with an empty title.
            var fileToolbarGroup = new MenuGroup(MintFileToolbarGroup)
            {
                Title = System.String.Empty
            };
            fileToolbarGroup.AddMenuItem(fileMenu);

            // Replaces any previous MainMenu, so items added to an earlier one are dropped.
            rootScope_.GlobalMenus.MainMenu = new MenuGroup("MAIN_MENU");

            var machineHealthProvider = localServiceScope.GetScopeObject<IMachineHealthProvider>();
            // The health group is only built when the provider resolves, and when it is, it is
            // added to MainMenu before the File group.
            if (machineHealthProvider != null)
            {
                var machineHealthToolbarGroup = new MenuGroup("MACHINE_HEALTH_TOOLBAR_GROUP")
                {
                    Title = System.String.Empty
                };

                machineHealthToolbarGroup.AddMenuItem(
                    new MachineHealthToolbarMenu(
                        rootScope_.SchedulerProvider,
                        rootScope_.Translator,
                        machineHealthProvider,
                        () =>
                        {
                            // Both objects are resolved when the action is invoked, not when the
                            // menu is built; if either is missing, the action does nothing.
                            var mdiManager = localServiceScope.GetScopeObject<MultipleWorkspaceManagerVm>();
                            var statusWorkspace = localServiceScope.GetScopeObject<MachineStatusWorkspaceVm>();
                            if (mdiManager != null && statusWorkspace != null)
                            {
                                mdiManager.Execute(new SelectWorkspaceCommand(statusWorkspace));
                            }
                        }
                    )
                );

                rootScope_.GlobalMenus.MainMenu.AddMenuItem(machineHealthToolbarGroup);
            }

            rootScope_.GlobalMenus.MainMenu.AddMenuItem(fileToolbarGroup);

            // The composer is created after both groups are in MainMenu. Its
            // ToolbarPanelStateStore is null when the settings lookup returns nothing or something
            // other than ToolbarPanelSettings.
            rootScope_.GlobalMenus.MenuContributionComposer = new MenuContributionComposer(
                rootScope_.GlobalMenus.MainMenu
            )
            {
                ToolbarPanelStateStore =
                    rootScope_.ApplicationSettings.GetSettingsObject(typeof(ToolbarPanelSettings), null)
                        is ToolbarPanelSettings toolbarPanelSettings
                        ? new ToolbarPanelSettingsStore(toolbarPanelSettings)
                        : null
            };

            // Builds the shared contributions from the HAL service's current component items.
            rootScope_.GlobalMenus.CommonMachineControlMenuContributions = CreateCommonMachineControlContributions(
                localServiceScope,
                halService.Components.Items
            );

            // Runs after the contributions are assigned; called earlier, it would only log the
            // "unavailable" warning.
            LogCommonToolbarMenuModel();
        }
    }
}
