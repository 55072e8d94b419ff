/*
 * Mutable holder of the menu factory, main menu group and contribution composer that workspaces
 * share when changing menus; the workspace manager allows the composer to be null.
 */
namespace Solsarel.Cnc.Workspaces
{
    using Solsarel.Core.Factory;
    using Solsarel.Core.Gui;
    using Solsarel.Core.Menus;
    
    public class WorkspaceMenuScope
    {
        public IFactory<MenuEntryVmBase, MenuVmFactoryArgs> MenuVmFactory { get; set; }
        public MenuGroup MainMenu { get; set; }
        public MenuContributionComposer MenuContributionComposer { get; set; }
    }
}
