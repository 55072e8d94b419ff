namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// A settings line editing a whole number; shown and edited as <see cref="MenuItemNumber"/>.
    /// </summary>
    public class MenuItemInteger : MenuItemNumber
    {
    }
}
