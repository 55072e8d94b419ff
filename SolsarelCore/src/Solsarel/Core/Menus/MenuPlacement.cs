namespace Solsarel.Core.Menus
{
    /// <summary>
    /// Where a contribution goes: a group of the main toolbar, or a group inside the menu named by
    /// its MenuPath.
    /// </summary>
    public enum MenuPlacement
    {
        Toolbar,
        Menu,
    }
}
