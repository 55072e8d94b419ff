namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Where a menu group is shown: the main menu and toolbar, or a tool panel.
    /// </summary>
    public enum MenuPresentationContext
    {
        Default,
        Tools,
    }
}
