using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Non-generic base class over MenuVm so XAML can name it as a root element type.
    /// </summary>
    public class MenuViewBase : ReactiveUserControl<MenuVm>
    {
    }
}
