using System.Windows.Controls;

namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// A line between the items of a settings group.
    /// </summary>
    public class MenuItemSeparator : Separator
    {
    }
}
